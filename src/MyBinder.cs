/*
 * Builds a BinaryFormatter whose type resolution goes through a whitelist binder. BindToType
 * rewrites the incoming assembly and type names, resolves the type, and throws
 * SerializationException unless IsAllowed accepts it, so deserialization stops at the first
 * disallowed or unresolvable type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace IxreVik.Game.Chess
{
    public class MyBinder : System.Runtime.Serialization.SerializationBinder
    {
        public static BinaryFormatter GetBinaryFormatter()
        {

            var bf = new  BinaryFormatter();
            bf.Binder = new MyBinder();
            return bf;
        }
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            //去除特征
            assemblyName = assemblyName.Replace("34b7a6e8bf164a9d", "7fec24e8fb52f5f7");
            typeName = typeName.Replace("34b7a6e8bf164a9d", "7fec24e8fb52f5f7");
            //去除公钥标记
            assemblyName = assemblyName.Replace("7fec24e8fb52f5f7", "null");
            typeName = typeName.Replace("7fec24e8fb52f5f7", "null");

            // Both names have by now had the first literal turned into the second and then the
            // second into "null", so a name carrying either ends up with "null".
            var fullName = typeName + ", " + assemblyName;
            var type = System.Type.GetType(fullName);
            // An unresolved name is retried with the full name of the
            // IxreVik.Game.Chess.EntityConfig assembly; Assembly.Load throws if that assembly
            // cannot be loaded.
            if (type == null)
            {
                assemblyName = System.Reflection.Assembly.Load("IxreVik.Game.Chess.EntityConfig").FullName;
                fullName = typeName + ", " + assemblyName;
                type = System.Type.GetType(fullName);
            }
            if (!IsAllowed(type))
            {
                throw new System.Runtime.Serialization.SerializationException("方案文件中有不允许的类型: " + fullName);
            }
            return type;
        }

        //只接受方案用到的类型: 本程序集, System.Drawing, 基本类型, 以及由它们组成的数组, List 和 Dictionary
        private static bool IsAllowed(System.Type type)
        {
            // A type that still did not resolve arrives as null and is rejected, so a failed
            // lookup becomes SerializationException.
            if (type == null)
            {
                return false;
            }
            // Arrays are judged by element type, so int[][] recurses twice down to int.
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            // Only List, Dictionary, KeyValuePair or the generic definition of the default string
            // comparer's runtime type pass, and only if every type argument passes too:
            // List<Point> passes, List<object> does not.
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                return (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>)
                    || definition == EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition())
                    && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
            }
            return type.Assembly == typeof(MyBinder).Assembly || type.Assembly == typeof(System.Drawing.Bitmap).Assembly
                || type.IsPrimitive || type == typeof(string) || type == typeof(decimal);
        }
    }
}
