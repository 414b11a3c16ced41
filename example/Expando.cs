/*
 * The event object a page script hands to a handler, as the host builds it: named values that
 * GetProperty or GetField answer. Only the members IExpandoExtension reads do any work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices.Expando;

namespace Example
{
    /// <summary>
    /// Expando is an IExpando, and so an IReflect, that holds named values read-only. SetProperty
    /// and SetField store wrapper members, and the lookups hand those wrappers back, so a caller
    /// reads a value through GetValue. Methods are not offered: GetMethod returns null, GetMethods,
    /// GetMember and GetMembers return empty arrays, and AddField, AddProperty, AddMethod,
    /// RemoveMember and InvokeMember throw NotSupportedException.
    /// </summary>
    public class Expando : IExpando
    {
        /// <summary>
        /// Properties and fields sit in separate dictionaries, so one name can be both a property
        /// and a field with different values. Keys use the default case-sensitive comparer, so
        /// "Email" and "email" are two entries.
        /// </summary>
        readonly Dictionary<string, PropertyInfo> _properties = new Dictionary<string, PropertyInfo>();
        readonly Dictionary<string, FieldInfo> _fields = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Setting a name again replaces its earlier wrapper instead of throwing. A null name
        /// throws ArgumentNullException from the dictionary, and a null value is stored as given.
        /// </summary>
        public void SetProperty(string name, object value) { _properties[name] = new ValueProperty(name, value); }
        public void SetField(string name, object value) { _fields[name] = new ValueField(name, value); }

        /// <summary>
        /// The binding flags are ignored and the match is by exact name only. A missing name gives
        /// null, not an exception, so callers must check for null before calling GetValue.
        /// </summary>
        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            PropertyInfo property;
            return _properties.TryGetValue(name, out property) ? property : null;
        }

        /// <summary>
        /// Looks in the field dictionary only, so a name stored with SetProperty is not found here.
        /// </summary>
        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            FieldInfo field;
            return _fields.TryGetValue(name, out field) ? field : null;
        }

        public FieldInfo AddField(string name) { throw new NotSupportedException(); }
        public PropertyInfo AddProperty(string name) { throw new NotSupportedException(); }
        public MethodInfo AddMethod(string name, Delegate method) { throw new NotSupportedException(); }
        public void RemoveMember(MemberInfo m) { throw new NotSupportedException(); }
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers) { return null; }
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr) { return null; }
        public MethodInfo[] GetMethods(BindingFlags bindingAttr) { return new MethodInfo[0]; }
        /// <summary>
        /// Builds a new array on each call, in the dictionary's enumeration order, so changing the
        /// array leaves the stored fields as they are.
        /// </summary>
        public FieldInfo[] GetFields(BindingFlags bindingAttr) { return new List<FieldInfo>(_fields.Values).ToArray(); }
        /// <summary>
        /// Forwards to the two-argument lookup, so the binder, return type and parameter types
        /// never narrow the match.
        /// </summary>
        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers) { return GetProperty(name, bindingAttr); }
        /// <summary>
        /// Program.Call turns this array into a name-to-value dictionary by calling GetValue on
        /// each entry.
        /// </summary>
        public PropertyInfo[] GetProperties(BindingFlags bindingAttr) { return new List<PropertyInfo>(_properties.Values).ToArray(); }
        /// <summary>
        /// Returns nothing even for stored names, so values can be found only through the property
        /// and field lookups.
        /// </summary>
        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr) { return new MemberInfo[0]; }
        public MemberInfo[] GetMembers(BindingFlags bindingAttr) { return new MemberInfo[0]; }
        public object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters) { throw new NotSupportedException(); }
        public Type UnderlyingSystemType { get { return typeof(Expando); } }

        /// <summary>
        /// ValueProperty wraps one fixed value as a read-only PropertyInfo of type object. GetValue
        /// returns that value whatever target, index or culture it is given, and SetValue throws.
        /// </summary>
        class ValueProperty : PropertyInfo
        {
            readonly string _name;
            readonly object _value;
            public ValueProperty(string name, object value) { _name = name; _value = value; }
            /// <summary>
            /// Ignores obj, so GetValue(expando, null) and GetValue(null, null) both return the
            /// stored value.
            /// </summary>
            public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) { return _value; }
            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) { throw new NotSupportedException(); }
            public override string Name { get { return _name; } }
            public override Type PropertyType { get { return typeof(object); } }
            public override PropertyAttributes Attributes { get { return PropertyAttributes.None; } }
            /// <summary>
            /// CanRead is true while GetGetMethod returns null, so reading works only through
            /// GetValue and not through an accessor MethodInfo.
            /// </summary>
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return false; } }
            public override Type DeclaringType { get { return typeof(Expando); } }
            public override Type ReflectedType { get { return typeof(Expando); } }
            public override MethodInfo[] GetAccessors(bool nonPublic) { return new MethodInfo[0]; }
            public override MethodInfo GetGetMethod(bool nonPublic) { return null; }
            public override MethodInfo GetSetMethod(bool nonPublic) { return null; }
            public override ParameterInfo[] GetIndexParameters() { return new ParameterInfo[0]; }
            public override object[] GetCustomAttributes(bool inherit) { return new object[0]; }
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[0]; }
            public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        }

        /// <summary>
        /// ValueField is the field counterpart of ValueProperty. GetValue returns the stored value
        /// for any target, and SetValue throws. FieldHandle throws as well, because no runtime
        /// field lies behind it.
        /// </summary>
        class ValueField : FieldInfo
        {
            readonly string _name;
            readonly object _value;
            public ValueField(string name, object value) { _name = name; _value = value; }
            public override object GetValue(object obj) { return _value; }
            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, CultureInfo culture) { throw new NotSupportedException(); }
            public override string Name { get { return _name; } }
            public override Type FieldType { get { return typeof(object); } }
            public override FieldAttributes Attributes { get { return FieldAttributes.Public; } }
            public override RuntimeFieldHandle FieldHandle { get { throw new NotSupportedException(); } }
            public override Type DeclaringType { get { return typeof(Expando); } }
            public override Type ReflectedType { get { return typeof(Expando); } }
            public override object[] GetCustomAttributes(bool inherit) { return new object[0]; }
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[0]; }
            public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        }
    }
}
