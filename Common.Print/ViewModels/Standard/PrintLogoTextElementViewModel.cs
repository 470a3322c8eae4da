/*
 * Defines the logo header element, passing 2 to the text-element base and supplying a localized
 * display name and a default size of 450 by 90.
 */
#region Using Directives

using Common.Localization.Properties;

#endregion

namespace Common.Print.ViewModels.Standard
{
    public class PrintLogoTextElementViewModel : PrintHeaderTextElementViewModel
    {
        public PrintLogoTextElementViewModel() : base(2)
        {
            Name = PrintModuleResources.LogoHeaderText;
        }

        public override double? DefaultWidth
        {
            get
            {
                return 450;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 90;
            }
        }
    }
}
