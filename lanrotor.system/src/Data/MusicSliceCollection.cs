/*
 * Keeps a hymn's music as an ordered list of image slices, in which each fixed slice opens a new
 * system and the slices after it belong to stanzas. PreSave and PreLoad convert the list to a
 * binary form and back. ByStanza and GetExtraSystemStanzas pick out slices per stanza.
 * ToXamlPackage uses GroupImages and GroupImagesBySystem to split the list into groups of systems,
 * then lays those groups out as document images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Documents;
using RENVATRA.Imaging;
using System.Windows.Media.Imaging;
using LANROTOR.Data.Formats;
using System.Windows.Threading;


using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
namespace LANROTOR.Data
{
    public sealed class MusicSliceCollection : List<MusicSlice>
    {
        /// <summary>
        /// Shallow copy: the new list holds the same MusicSlice objects, so a change made to a
        /// slice through one list shows in the other.
        /// </summary>
        public MusicSliceCollection Clone()
        {
            MusicSliceCollection result = new MusicSliceCollection();
            foreach (MusicSlice slice in this)
            {
                result.Add(slice);
            }
            return result;
        }


        public MusicSliceCollection ByStanza(Stanza stanza)
        {
            return this.ByStanza(stanza, true);
        }
        /// <summary>
        /// Walks backwards so that a fixed slice is kept only when the nearest later kept slice
        /// belongs to the stanza; a fixed slice with no later stanza slice is dropped. For [F1, A,
        /// B, F2, A] and stanza A, the result is [F1, A, F2, A]. If no slice carries the stanza's
        /// Id, the result is empty.
        /// </summary>
        public MusicSliceCollection ByStanza(Stanza stanza, bool includeFixed)
        {
            MusicSliceCollection result = new MusicSliceCollection();
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].IsFixed)
                {

                    if (result.Count > 0 && !result[0].IsFixed)
                    {
                        result.Insert(0, this[i]);
                    }
                    continue;
                }
                if (this[i].StanzaID == stanza.Id)
                {

                    result.Insert(0, this[i]);
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the layout PreSave writes: an Int32 count, then for each slice a Boolean IsFixed,
        /// a length-prefixed Guid string, an Int32 byte length and that many image bytes. Null
        /// input or fewer than 4 bytes gives an empty collection. On any exception the error is
        /// logged and the slices read so far are returned.
        /// </summary>
        public static MusicSliceCollection PreLoad(byte[] bytes)
        {
            MusicSliceCollection result = new MusicSliceCollection();
            MusicSlice s;
            int length = 0;
            BinaryReader reader = null;
            MemoryStream ms = null;

            try
            {
                if (bytes != null && bytes.Length >= 4)
                {
                    ms = new MemoryStream(bytes);
                    reader = new BinaryReader(ms);
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        s = new MusicSlice();
                        s.IsFixed = reader.ReadBoolean();
                        // Guid strings are written in "N" form (32 hex digits, no hyphens), which
                        // the Guid string constructor accepts.
                        s.StanzaID = new Guid(reader.ReadString());
                        length = reader.ReadInt32();
                        s.Bitmap = ImageSerializationUtilities.LoadBitmap(reader.ReadBytes(length));
                        result.Add(s);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.WriteLine("Hymns.PreLoadMusicContent: " + ex.Message);
                AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (ms != null) ms.Close();
            }
            return result;
        }
        /// <summary>
        /// Writes the format PreLoad reads back, storing each bitmap through
        /// ImageSerializationUtilities.SavePng with its byte length in front. There is no catch, so
        /// a failure reaches the caller after the writer and stream are closed.
        /// </summary>
        public static byte[] PreSave(MusicSliceCollection value)
        {
            MemoryStream ms = null;
            BinaryWriter writer = null;
            MusicSlice musicSlice;

            try
            {
                ms = new MemoryStream();

                writer = new BinaryWriter(ms);


                int count = value.Count;

                writer.Write(count);

                for (int i = 0; i < count; i++)
                {
                    musicSlice = value[i];


                    writer.Write(musicSlice.IsFixed);
                    writer.Write(musicSlice.StanzaID.ToString("N"));

                    byte[] b = ImageSerializationUtilities.SavePng(musicSlice.Bitmap);

                    writer.Write(b.Length);
                    writer.Write(b);
                }

                // The array is taken before the finally block closes the stream.
                return ms.ToArray();
            }
            finally
            {
                if (writer != null) writer.Close();
                if (ms != null) ms.Close();
            }
        }
        public SelectedStanzaCollection GetExtraSystemStanzas(SelectedStanzaCollection selectedStanzas)
        {
            return GetExtraSystemStanzas(selectedStanzas, -1);
        }
        /// <summary>
        /// Returns the selected stanzas that need a system of their own. A stanza with no slice at
        /// all is always included, since ByStanza then returns nothing. With maxStanzasPerSystem at
        /// 0 or above, stanza slices are also counted per system, and the count restarts at each
        /// fixed slice. Past the limit, each further slice's selected stanza is added once; with a
        /// limit of 2 and a system F, A, B, C, stanza C is added. The shorter overload passes -1,
        /// which skips this count.
        /// </summary>
        public SelectedStanzaCollection GetExtraSystemStanzas(SelectedStanzaCollection selectedStanzas, 
                                                              int maxStanzasPerSystem)
        {
            SelectedStanzaCollection result = new SelectedStanzaCollection(selectedStanzas.AllStanzas);

            Stanza s;

            for (int i = 0; i < selectedStanzas.Count; i++)
            {
                s = selectedStanzas[i];
                if (ByStanza(s, false).Count == 0)
                    result.Add(s);
            }

            if (maxStanzasPerSystem >= 0)
            {
                int stanzaCount = 0;
                for(int i = 0; i < Count; i++)
                {
                    MusicSlice slice = this[i];
                    if (slice.IsFixed)
                    {
                        stanzaCount = 0;
                        continue;
                    }

                    s = selectedStanzas.Find(slice.StanzaID);
                    // A stanza already in the result is not counted again, so it adds nothing to a
                    // system's count.
                    if (s != null && result.Find(slice.StanzaID) == null)
                    {
                        stanzaCount++;
                        if (stanzaCount > maxStanzasPerSystem)
                        {
                            result.Add(s);
                        }
                    }

                }
            }

            return result;
        }
        
        /// <summary>
        /// The bitmaps of one system in display order: the fixed slice's image first, when there is
        /// one, then the stanza slices.
        /// </summary>
        private class SystemImageList : List<BitmapSource>
        {
        }
        
        
        /// <summary>
        /// Presentation output gets one group per stanza and per refrain repeat, with a page break
        /// before each non-empty group after the first. Other output gets a single group of all
        /// selected stanzas and no breaks. With ConcatenateImages, each system is merged into one
        /// image; otherwise its slices are appended one by one, between BeginChanges and
        /// CommitChanges.
        /// </summary>
        public XdmlPackage ToXamlPackage(FormattingProperties properties)
        {
            XdmlPackage d = XdmlPackage.Create(true);
            d.BeginChanges();

            bool addPara = false;
            bool isPresentation = properties.FormattingToken is PresentationFormattingToken;
            bool oneStanzaPerSystem = isPresentation;
            List<List<SystemImageList>> systemGroups = GroupImages(this, properties.SelectedStanzas, oneStanzaPerSystem);

            


            if (Globals.Preferences.ConcatenateImages)
            {
                foreach (List<SystemImageList> groups in systemGroups)
                {
                    if (groups != null && groups.Count > 0)
                    {
                        if (addPara)
                        {
                            d.AppendXaml("<Paragraph BreakPageBefore=\"True\"/>");
                        }

                        for (int j = 0; j < groups.Count; j++)
                        {
                            BitmapSource bmp = ImageTransformationUtilities.ConcatenateImages(groups[j]);
                            d.AppendImage(bmp);
                        }

                        if (isPresentation)
                        {
                            if (oneStanzaPerSystem)
                                addPara = true;
                        }
                    }

                }
            }
            else
            {

                foreach (List<SystemImageList> groups in systemGroups)
                {
                    for (int j = 0; j < groups.Count; j++)
                    {

                        if (groups != null && groups.Count > 0)
                        {
                            // The check on j == 0 limits the break to once per group, ahead of
                            // that group's first system.
                            if (addPara && j == 0)
                            {
                                d.AppendXaml("<Paragraph BreakPageBefore=\"True\"/>");
                            }

                            SystemImageList sysImages = groups[j];

                            for (int i = 0; i < sysImages.Count; i++)
                            {
                                d.AppendImage(sysImages[i]);
                            }

                            if (isPresentation)
                            {
                                if (oneStanzaPerSystem)
                                    addPara = true;
                            }
                        }

                    }
                }
            }

            d.CommitChanges();
            return d;
        }



        private static List<SystemImageList> GroupImagesBySystem(MusicSliceCollection slices)
        {
            return GroupImagesBySystem(slices, null);
        }

        /// <summary>
        /// A fixed slice closes the current system and opens a new one holding its image, and each
        /// stanza slice that passes the mask joins the current system. A system is kept only if at
        /// least one stanza slice landed in it. Slices before the first fixed slice form a system
        /// with no fixed image. With [F1, A, F2, B] and mask {A}, the result is one system: F1,
        /// then A. A null mask lets every stanza through.
        /// </summary>
        private static List<SystemImageList> GroupImagesBySystem(
                              MusicSliceCollection slices, 
                              SelectedStanzaCollection stanzaMask)
        {
            List<SystemImageList> result = new List<SystemImageList>();

            MusicSlice slice;

            SystemImageList systemImages = null;

            bool foundStanza = false;

            for (int i = 0; i < slices.Count; i++)
            {
                slice = slices[i];
                if (slice.IsFixed)
                {
                    if (systemImages != null)
                    {
                        if (foundStanza)
                            result.Add(systemImages);
                    }

                    systemImages = new SystemImageList();
                    systemImages.Add(slice.Bitmap);
                    foundStanza = false;
                }
                else if (stanzaMask == null || stanzaMask.Contains(slice.StanzaID))
                {
                    if (systemImages == null)
                    {
                        systemImages = new SystemImageList();
                    }
                    systemImages.Add(slice.Bitmap);
                    foundStanza = true;
                }
            }

            if (systemImages != null)
            {
                if (foundStanza)
                    result.Add(systemImages);
            }

            return result;
        }
        /// <summary>
        /// Non-presentation output becomes one group built with the mask. For one stanza per
        /// system, the refrain's systems are built once and then repeated. A refrain at the mask's
        /// first position leads, and every non-refrain stanza is followed by the refrain, so [R,
        /// V1, V2] gives R, V1, R, V2, R. Without a refrain the repeats are empty lists, which
        /// ToXamlPackage skips. These stanzas are not masked again, since ByStanza already limits
        /// the slices.
        /// </summary>
        private static List<List<SystemImageList>> GroupImages(
                                    MusicSliceCollection slices, 
                                    SelectedStanzaCollection stanzaMask,
                                    bool oneStanzaPerSystem)
        {
            bool repeatRefrain = true;

            List<List<SystemImageList>> result = new List<List<SystemImageList>>();

            List<SystemImageList> refrain = new List<SystemImageList>();
            List<SystemImageList> s;

            if (!oneStanzaPerSystem)
            {
                s = GroupImagesBySystem(slices, stanzaMask);
                result.Add(s);
            }
            else
            {
                Stanza r = stanzaMask.GetRefrain();
                if (r != null)
                {
                    if (repeatRefrain)
                    {
                        refrain = GroupImagesBySystem(slices.ByStanza(r));
                    }
                }

                if (stanzaMask.IndexOf(r) == 0)
                {
                    result.Add(refrain);
                }

                foreach (Stanza ss in stanzaMask)
                {
                    if (repeatRefrain)
                        if (ss.IsRefrain)
                            continue;

                    s = GroupImagesBySystem(slices.ByStanza(ss));
                    result.Add(s);
                    result.Add(refrain);
                }
            }
            return result;
        }
    }
}
