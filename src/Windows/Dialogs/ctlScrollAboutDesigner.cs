/*
 * Removes layout, scrolling, font, validation and tab-order entries from the property list the
 * Windows Forms designer shows for its control, and keeps the rest as ScrollableControlDesigner
 * supplies it.
 */
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Collections;

namespace FSLib.Windows.Dialogs
{
    /// <summary>
    /// 针对ctlScrollAbout控件的设计器
    /// </summary>
    internal class ctlScrollAboutDesigner : ScrollableControlDesigner
    {
        protected override void PreFilterProperties(IDictionary properties)
        {
            // The base filtering runs first, so the removals below act on the list it has built.
            base.PreFilterProperties(properties);

            //--去掉无用的属性，缩减属性列表数量--//
            properties.Remove("AllowDrop");
            // IDictionary.Remove leaves the dictionary unchanged when a name is absent, so entries
            // that are not present are simply skipped.
            properties.Remove("AutoScroll");
            properties.Remove("AutoScrollMargin");
            properties.Remove("AutoScrollMinSize");
            properties.Remove("AutoSize");
            properties.Remove("AutoSizeMode");
            properties.Remove("AutoValidate");
            properties.Remove("BackgroundImageLayout");
            properties.Remove("CausesValidation");
            properties.Remove("Font");
            properties.Remove("FontColor");
            properties.Remove("ForeColor");
            properties.Remove("IsScrolling");
            properties.Remove("Margin");
            properties.Remove("MaximumSize");
            properties.Remove("MinimumSize");
            properties.Remove("Padding");
            properties.Remove("TabIndex");
            properties.Remove("TabStop");
        }
    }
}
