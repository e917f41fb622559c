/*
 * Turns an icon code into a one-character string by treating the enum value as a Unicode code
 * point; values above 0xFFFF become a surrogate pair.
 */
using SetupTSE.Main;
using System;
using System.Windows.Markup;

namespace SetupTSE.Utils.MExtension
{
    [MarkupExtensionReturnType]
    public class IntelIcon : MarkupExtension
    {
        public IntelIconCode Icon { get; set; }

        public static string GetValue(IntelIconCode icon)
        {
            return char.ConvertFromUtf32((int) icon);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return char.ConvertFromUtf32((int) Icon);
        }
    }
}
