/*
 * Attribute carrying one IgnoreDatasources switch, false unless set through the constructor or the
 * public setter.
 */
using System;

namespace Obdenix.Designer.DataModels
{
    public class DefaultDialogAttribute : Attribute
    {
        public bool IgnoreDatasources { get; set; }

        public DefaultDialogAttribute()
        {
            IgnoreDatasources = false;
        }

        public DefaultDialogAttribute(bool ignoreDatasources)
        {
            IgnoreDatasources = ignoreDatasources;
        }
    }
}
