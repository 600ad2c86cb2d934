using System;
using System.Linq;
using System.Reflection;

using System.Collections.Generic;
using System.ComponentModel;

namespace SimplePackingPrinter.Model
{
    /// <summary>
    /// Binding between source(must be INotifyPropertyChanged) and target properties.
    /// Support type conversion via TypeConverter class.
    /// Manual update via Refresh().
    /// WARN: It can cause memary leaks.
    /// </summary>
    public class PropertyBinding
    {
        object m_sourceObj;
        object m_targetObj;
        PropertyInfo m_sourceProp;
        PropertyInfo m_targetProp;
        System.ComponentModel.TypeConverter m_typeConverter;

        void SubscribeToNotify()
        {
            ((INotifyPropertyChanged)m_sourceObj).PropertyChanged += new PropertyChangedEventHandler(PropertyBinding_PropertyChanged);
        }

        void PropertyBinding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to the bound source property, or to all properties (a null or empty name),
            // start an update; other property names are ignored.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == m_sourceProp.Name) Refresh();
        }
        
        /// <summary>
        /// Copies the current source value to the target now, going through the converter when one
        /// was given.
        /// </summary>
        public void Refresh()
        {
            var value = m_sourceProp.GetValue(m_sourceObj, null);
            if (m_typeConverter != null)
                value = m_typeConverter.ConvertTo(value, m_targetProp.PropertyType);
            m_targetProp.SetValue(m_targetObj, value, null);
        }

        #region static members
        /// <summary>
        /// Every binding is kept here for the whole life of the process, and the source event holds
        /// on to it as well, so bindings are never collected.
        /// </summary>
        static List<PropertyBinding> mS_bindingPool = new List<PropertyBinding>();
        #endregion static members

        /// <summary>
        /// Create properties binding
        /// </summary>
        /// <param name="source">Source object [INotifyPropertyChanged]</param>
        /// <param name="sourceName">Source property name</param>
        /// <param name="target">Destination property object</param>
        /// <param name="targetName">Destination property name</param>
        /// <returns>Created binding</returns>
        public static PropertyBinding Bind(object source, string sourceName, object target, string targetName)
        {
            var sourceProp = source.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == sourceName);
            if (sourceProp == null) throw new MissingMemberException(
                string.Format("Can't find property {0} in source object (type {1})", sourceName, source.GetType()));

            var targetProp = target.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == targetName);
            if (targetProp == null) throw new MissingMemberException(
                string.Format("Can't find property {0} in target object (type {1})", targetName, target.GetType()));

            // Without a converter the two property types must be exactly the same; an assignable
            // subtype is rejected.
            if (sourceProp.PropertyType != targetProp.PropertyType) throw new ArgumentException(
                string.Format("source property ({0}) has different type with target property ({1})", sourceProp.PropertyType, targetProp.PropertyType));

            var pb = new PropertyBinding() { m_sourceObj = source, m_targetObj = target, m_sourceProp = sourceProp, m_targetProp = targetProp };

            // A source that does not raise change events is still bound, but only Refresh()
            // updates the target.
            if (source is INotifyPropertyChanged)
            {
                pb.SubscribeToNotify();
            }

            mS_bindingPool.Add(pb);
            return pb;
        }


        /// <summary>
        /// Create properties binding
        /// </summary>
        /// <param name="source">Source object [INotifyPropertyChanged]</param>
        /// <param name="sourceName">Source property name</param>
        /// <param name="target">Destination property object</param>
        /// <param name="targetName">Destination property name</param>
        /// <param name="typeConverter">Type converter between source and destination types</param>
        /// <returns>Created binding</returns>
        public static PropertyBinding Bind(object source, string sourceName, object target, string targetName, TypeConverter typeConverter)
        {
            var sourceProp = source.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == sourceName);
            if (sourceProp == null) throw new MissingMemberException(
                string.Format("Can't find property {0} in source object (type {1})", sourceName, source.GetType()));

            var targetProp = target.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == targetName);
            if (targetProp == null) throw new MissingMemberException(
                string.Format("Can't find property {0} in target object (type {1})", targetName, target.GetType()));

            // The converter, one for the source type, is asked to convert to the target type, as
            // Refresh does, before the binding is made. A null converter throws here.
            if (!typeConverter.CanConvertTo(targetProp.PropertyType)) throw new ArgumentException(
                string.Format("typeConverter can't convert source property ({0}) to type property ({1})", sourceProp.PropertyType, targetProp.PropertyType));

            var pb = new PropertyBinding()
            {
                m_sourceObj = source,
                m_targetObj = target,
                m_sourceProp = sourceProp,
                m_targetProp = targetProp,
                m_typeConverter = typeConverter
            };

            if (source is INotifyPropertyChanged)
            {
                pb.SubscribeToNotify();
            }

            mS_bindingPool.Add(pb);
            return pb;
        }
    }
}
