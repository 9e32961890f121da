/*
 * Saves and loads the fields of an owner object that carry Save_DefV, to and from a ConfigNode, by
 * reflection. The constructor records each marked field with its flags and default.
 * PutValuesToSave writes the fields marked isSave, and GetValuesFromSave reads all recorded fields
 * back. A field whose type has a parameterless Save returning ConfigNode is written as a child
 * node and read back through that type's Load(ConfigNode) into the existing object. Colors, Icons,
 * enums and other convertible values are written as single values in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine;

namespace SuperFilter
{
    public class SaveLoad
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private string _logName;
        private object _owner;
        private List<MemberFieldData> _fields = new List<MemberFieldData>();

        public SaveLoad(string logName, object owner)
        {
            _logName = logName;
            _owner = owner;
            // Without DeclaredOnly this includes non-private inherited fields, but private fields
            // of base classes are not returned.
            foreach (FieldInfo field in owner.GetType().GetFields(Members))
            {
                Save_DefV attribute = (Save_DefV)Attribute.GetCustomAttribute(field, typeof(Save_DefV));
                if (attribute != null)
                {
                    _fields.Add(new MemberFieldData { Name = field.Name, isSave = attribute.isSave, isfromCFG = attribute.isfromCFG, defVal = attribute.defVal, _type = field.FieldType });
                }
            }
        }

        public void PutValuesToSave(ConfigNode node)
        {
            foreach (MemberFieldData data in _fields)
            {
                object value = _owner.GetType().GetField(data.Name, Members).GetValue(_owner);
                // A null field is not written, so on load its default applies, if it has one.
                if (!data.isSave || value == null)
                {
                    continue;
                }
                MethodInfo save = data._type.GetMethod("Save", Members, null, Type.EmptyTypes, null);
                if (save != null && save.ReturnType == typeof(ConfigNode))
                {
                    node.AddNode(data.Name, (ConfigNode)save.Invoke(value, null));
                }
                else if (value is Color color)
                {
                    // For example, the colour (1, 0.5, 0, 1) is written as "1,0.5,0,1", which Read
                    // splits and parses back.
                    node.AddValue(data.Name, string.Join(",", new[] { color.r, color.g, color.b, color.a }.Select(f => f.ToString(CultureInfo.InvariantCulture))));
                }
                else if (value is Icon icon)
                {
                    // An icon is saved by name only. Read looks it up in
                    // PartCategorizer.Instance.iconLoader and gets null for a name not registered
                    // there.
                    node.AddValue(data.Name, icon.name);
                }
                else
                {
                    node.AddValue(data.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
        }

        public void GetValuesFromSave(ConfigNode node)
        {
            foreach (MemberFieldData data in _fields)
            {
                FieldInfo field = _owner.GetType().GetField(data.Name, Members);
                try
                {
                    if (node.HasNode(data.Name))
                    {
                        // Load fills the object the field already holds; the field itself is not
                        // reassigned.
                        data._type.GetMethod("Load", Members, null, new[] { typeof(ConfigNode) }, null).Invoke(field.GetValue(_owner), new object[] { node.GetNode(data.Name) });
                    }
                    else if (node.HasValue(data.Name))
                    {
                        field.SetValue(_owner, Read(data._type, node.GetValue(data.Name)));
                    }
                    else if (data.defVal != null)
                    {
                        // The default is used only when the save has neither a node nor a value of
                        // this name.
                        field.SetValue(_owner, data.defVal);
                    }
                }
                catch (Exception e)
                {
                    // GetBaseException unwraps the reflection wrapper, so the printed message is
                    // the real cause. One field's failure doesn't stop the rest from loading.
                    MonoBehaviour.print(_logName + " cannot read " + data.Name + ": " + e.GetBaseException().Message);
                }
            }
        }

        private static object Read(Type type, string text)
        {
            if (type == typeof(Color))
            {
                float[] c = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Color(c[0], c[1], c[2], c[3]);
            }
            if (type == typeof(Icon))
            {
                return PartCategorizer.Instance.iconLoader.icons.Find((Icon f) => f.name == text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            // Anything else, such as bool, int or string, goes through ChangeType in the invariant
            // culture.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
