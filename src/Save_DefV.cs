/*
 * Marks a field for SaveLoad: isSave lets PutValuesToSave write it, and defVal is set when a save
 * lacks the field.
 */
using System;

namespace SuperFilter
{
    [AttributeUsage(AttributeTargets.Field)]
    public class Save_DefV : Attribute
    {
        public bool isSave;
        public bool isfromCFG;
        public object defVal;

        public Save_DefV(bool isSave, bool isfromCFG, object defVal)
        {
            this.isSave = isSave;
            this.isfromCFG = isfromCFG;
            this.defVal = defVal;
        }
    }
}
