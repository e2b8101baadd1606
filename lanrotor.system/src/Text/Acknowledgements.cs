using System;
using System.Linq;
using LANROTOR;

namespace LANROTOR.Text
{
    /// <summary>
    /// Stores expansive text citations.
    /// </summary>
    public static class Acknowledgements
    {
        /// <summary>
        /// Short form of the ESV citation.
        /// </summary>
        public const string ESVShort =
            "Scripture quotations are from <Span FontStyle=\"Italic\">The Holy Bible, English Standard Version</Span>" +
            ", copyright © 2001 by Crossway Bibles, a division of Good News Publishers. Used by permission." +
            " All rights reserved.";

        /// <summary>
        /// Longer form of the ESV citation.
        /// </summary>
        public const string ESVLong =
            "Unless otherwise indicated, all scripture quotations are from <Span FontStyle=\"Italic\">The Holy Bible, English Standard Version</Span>" +
            ", copyright © 2001 by Crossway Bibles, a division of Good News Publishers. Used by permission." +
            " All rights reserved.";

        /// <summary>
        /// LANROTOR source citation.
        /// </summary>
        public const string LANROTOR = "From <Span FontStyle=\"Italic\">Lutheran Service Book</Span> © 2006 Ixnenor Publishing House.";

        /// <summary>
        /// LutheranServiceBuilder citation.
        /// </summary>
        public const string Builder = "Created by Lutheran Service Builder © 2006 Ixnenor Publishing House.";
    }
}
