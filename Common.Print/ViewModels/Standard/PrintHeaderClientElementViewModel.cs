/*
 * Defines the client block of a print header: a text element named from localized resources, sized
 * 370 by 60 by default, whose text falls back to an RTF template when none is loaded.
 */
#region Using Directives

using Common.Localization.Properties;

#endregion

namespace Common.Print.ViewModels.Standard
{
    public class PrintHeaderClientElementViewModel : PrintHeaderTextElementViewModel
    {
        /// <summary>
        /// The template holds three paragraphs for the $cfull, $caddress and $cphone placeholders;
        /// RTF sizes are in half-points, so \fs18 gives 9-point text in font f2, Segoe UI.
        /// </summary>
        private const string DefaultText = "{\\rtf1\\ansi\\ansicpg1252\\uc1\\htmautsp\\deff2{\\fonttbl{\\f0\\fcharset0 Times New Roman;}{\\f2\\fcharset0 Segoe UI;}}{\\colortbl\\red0\\green0\\blue0;\\red255\\green255\\blue255;}\\loch\\hich\\dbch\\pard\\plain\\ltrpar\\itap0{\\lang1033\\fs18\\f2\\cf0 \\cf0\\ql\\sl15\\slmult0{\\f2 {\\ltrch $cfull}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\sl15\\slmult0\\par}\r\n" +
                                           "{\\f2 {\\ltrch $caddress}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\sl15\\slmult0\\par}\r\n" +
                                           "{\\f2 {\\ltrch $cphone}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\sl15\\slmult0\\par}\r\n" +
                                           "}\r\n" +
                                           "}";

        public PrintHeaderClientElementViewModel() : base(3)
        {
            Name = PrintModuleResources.ClientHeaderText;
        }

        public override double? DefaultWidth
        {
            get
            {
                return 370;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 60;
            }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // The template is applied only when Text is null, so an empty string left by the base
            // load is kept; true is returned whatever the base returns.
            if (Text == null)
            {
                Text = DefaultText;
            }

            return true;
        }
    }
}
