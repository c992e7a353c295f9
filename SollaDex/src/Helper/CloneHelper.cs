/*
 * Copies objects through reflection, one property at a time. DeepCloneObject creates a new T
 * through its public parameterless constructor. For each writable public property of T, it reads
 * the source value and writes it back through Convert.ChangeType, unwrapping Nullable<> first.
 * DeepCloneList does the same per-property copy for each item and adds the copies to a new List<T>
 * in the same order. A reference-type property whose type is not IConvertible ends up holding the
 * same instance as the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace SollaDex.Helper
{
    /// <summary>
    /// 克隆辅助类
    /// </summary>
    public static class CloneHelper
    {
        #region 克隆对象
        /// <summary>	
        /// 克隆对象	
        /// </summary>	
        /// <typeparam name="T"></typeparam>	
        /// <param name="t"></param>	
        /// <returns></returns>	
        public static T DeepCloneObject<T>(this T t) where T : class
        {
            // T must have a public parameterless constructor, or Activator throws
            // MissingMethodException. Properties are read from T itself, so if t is a subclass
            // instance, only T's properties are copied.
            T newObject = Activator.CreateInstance<T>(); // 实例赋值后的新对象	
            // 获取对象的所有属性，并逐一赋值	
            foreach (PropertyInfo property in newObject.GetType().GetProperties())
            {
                // Read-only properties are skipped and keep whatever the constructor gave the new
                // object.
                if (!property.CanWrite)
                {
                    continue;
                }
                // Nullable<T> properties are converted to their underlying type, because
                // ChangeType cannot target Nullable<>. A null source value on such a property
                // is copied as null.
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    //对Nullable类型的特殊处理	
                    NullableConverter nullableConverter = new NullableConverter(property.PropertyType);
                    //如果不转换，则默认装箱为Object类型	
                    object sourceValue = property.GetValue(t);
                    // For example, an int? property holding 5 is converted to int 5 and stored
                    // back in the property, and null stays null.
                    property.SetValue(newObject, sourceValue == null ? null : Convert.ChangeType(sourceValue, nullableConverter.UnderlyingType), null);
                }
                else
                {
                    //绑定源属性的值	
                    property.SetValue(newObject, Convert.ChangeType(property.GetValue(t), property.PropertyType), null);
                }
            }
            return newObject;
        }
        #endregion

        #region 克隆IList
        /// <summary>	
        /// 克隆IList	
        /// </summary>	
        /// <typeparam name="T"></typeparam>	
        /// <param name="tList"></param>	
        /// <returns></returns>	
        public static IList<T> DeepCloneList<T>(this IList<T> tList) where T : class
        {
            // An empty input gives an empty new list; a null tList throws when it is enumerated.
            IList<T> newObject = new List<T>();
            foreach (T t in tList)
            {
                // Each item is rebuilt as T, so properties that exist only on a subclass of an
                // item are not copied.
                T obj = Activator.CreateInstance<T>(); // 实例赋值后的新对象	
                // 获取对象的所有属性，并逐一赋值	
                foreach (PropertyInfo property in obj.GetType().GetProperties())
                {
                    if (!property.CanWrite)
                    {
                        continue;
                    }
                    // Same Nullable<> handling as in DeepCloneObject.
                    if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    {
                        //对Nullable类型的特殊处理	
                        NullableConverter nullableConverter = new NullableConverter(property.PropertyType);
                        //如果不转换，则默认装箱为Object类型	
                        object sourceValue = property.GetValue(t);
                        property.SetValue(obj, sourceValue == null ? null : Convert.ChangeType(sourceValue, nullableConverter.UnderlyingType), null);
                    }
                    else
                    {
                        //绑定源属性的值	
                        property.SetValue(obj, Convert.ChangeType(property.GetValue(t), property.PropertyType), null);
                    }
                }
                newObject.Add(obj);
            }
            return newObject;
        }
        #endregion
    }
}
