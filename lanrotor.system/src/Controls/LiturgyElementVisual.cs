/*
 * Draws one liturgy element as a tree node: the element's name in a styled span, followed by a
 * bold suffix naming its shared role. The constructor builds these inlines once and subscribes to
 * the element's property changes. When the type or shared role changes, CreateAppearance is passed
 * to the visual's Dispatcher and restyles the same inlines in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using RENVATRA.Controls;
using LANROTOR.Data;
namespace LANROTOR.Controls
{
    public class LiturgyElementVisual : TreeNodeVisual
    {
        public LiturgyElementVisual(ILiturgyElement element) : base(element)
        {

            Focusable = true;

            // Only Type and SharedRole changes lead to a redraw; see element_PropertyChanged.
            element.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(element_PropertyChanged);

            runRole = new Run();
            runRole.FontWeight = System.Windows.FontWeights.Bold;
            runRole.Foreground = brushRole;

            runName = new Run();
            spanName = new Span(runName);

            // The name span comes first and the role run second, so the role reads as a suffix
            // such as " (Choir)".
            TextBlock.Inlines.Add(spanName);

            TextBlock.Inlines.Add(runRole);
        }
        #region Members

        /// <summary>
        /// Casts the base class's Node back to the element passed to the constructor.
        /// </summary>
        protected ILiturgyElement element
        {
            get
            {
                return (ILiturgyElement)Node;
            }
        }

        private Run runRole;
        private Run runName;
        private Span spanName;
        private Brush brushRubric = Brushes.Red;
        private Brush brushCommonElement = new SolidColorBrush(Color.FromArgb(255, 37, 99, 134));
        private Brush brushOptionGroup = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));
        private Brush brushRole = new SolidColorBrush(Color.FromArgb(255, 37, 171, 175));

        #endregion
        #region Event Handlers

        void element_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names, including Name, do not trigger CreateAppearance here.
            switch (e.PropertyName)
            {
                case "Type":
                    Dispatcher.InvokeSafe(new System.Action(CreateAppearance));
                    break;
                case "SharedRole":
                    Dispatcher.InvokeSafe(new System.Action(CreateAppearance));
                    break;
            }
        }
        #endregion
        public override void CreateAppearance()
        {

            runName.Text = element.Name;

            // SharedRole.Empty stands for no role; the role run is then emptied so that an earlier
            // suffix does not linger.
            if (element.SharedRole != SharedRole.Empty)
            {
                runRole.Text = " (" + element.SharedRole.Name + ")";
            }
            else
            {
                runRole.Text = "";
            }

            // The first matching test wins: common elements first, then headings and rites, then
            // invisible types, then rubrics and everything else.
            if (element.Type == LiturgyElementTypes.CommonElement)
            {
                spanName.Foreground = brushCommonElement;
                spanName.FontStyle = FontStyles.Normal;
                spanName.FontWeight = FontWeights.Bold;
            }
            else if (element.Type == LiturgyElementTypes.Heading || element.Type == LiturgyElementTypes.Rite)
            {
                spanName.Foreground = Brushes.Black;
                spanName.FontStyle = FontStyles.Normal;
                spanName.FontWeight = FontWeights.Bold;
            }
            else if (element.Type.IsInvisible)
            {
                spanName.Foreground = brushOptionGroup;
                spanName.FontStyle = FontStyles.Normal;
                spanName.FontWeight = FontWeights.Normal;
            }
            else
            {
                // Only these two branches set TextWrapping; the earlier branches keep whatever
                // wrapping the TextBlock already had.
                if (element.Type == LiturgyElementTypes.Rubric)
                {
                    TextBlock.TextWrapping = TextWrapping.Wrap;
                    spanName.Foreground = brushRubric;
                    spanName.FontStyle = FontStyles.Italic;
                    spanName.FontWeight = FontWeights.Normal;
                }
                else
                {
                    TextBlock.TextWrapping = TextWrapping.NoWrap;
                    spanName.Foreground = Brushes.Black;
                    spanName.FontStyle = FontStyles.Normal;
                    spanName.FontWeight = FontWeights.Normal;
                }
            }
            // Sets the TextBlock holding both inlines as the visual's content.
            Content = TextBlock;
        }
    }
}
