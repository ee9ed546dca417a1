using System;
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
            assemblyName = assemblyName.Replace("34b7a6e8bf164a9d", "7f10bbbd759d7498");
            typeName = typeName.Replace("34b7a6e8bf164a9d", "7f10bbbd759d7498");
            //去除公钥标记
            assemblyName = assemblyName.Replace("7f10bbbd759d7498", "null");
            typeName = typeName.Replace("7f10bbbd759d7498", "null");

            var fullName = typeName + ", " + assemblyName;
            var type = System.Type.GetType(fullName);
            if (type == null)
            {
                assemblyName = System.Reflection.Assembly.Load("IxreVik.Game.Chess.EntityConfig").FullName;
                fullName = typeName + ", " + assemblyName;
                type = System.Type.GetType(fullName);
            }
            return type;
        }
    }
}
