/*
 * Opens a WCF client channel of contract T over net.tcp with an unsecured NetTcpBinding. Every
 * operation's serializer is made to accept object[] values. ServidorKSoActiv.Abrir calls
 * CreaBinding and AgregaTiposConocidos for its host, so both ends share the binding and the known
 * types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(CreaBinding(), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            // This runs before CreateChannel, because the factory applies the operation behaviors
            // when it builds the channel.
            AgregaTiposConocidos(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        public static NetTcpBinding CreaBinding()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        /* Cada arreglo de variantes COM llega como object[]: se declara como tipo conocido en todas las operaciones */
        public static void AgregaTiposConocidos(ContractDescription contrato)
        {
            foreach (OperationDescription operacion in contrato.Operations)
            {
                // Behaviors are keyed by their exact type, so the default one is removed and the
                // subclass becomes the operation's only serializer behavior.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
        }

        class SerializadorConArreglos : DataContractSerializerOperationBehavior
        {
            public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
            {
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                // The contract's own known types are kept, and object[] is added to a copy of that
                // list.
                List<Type> _tipos = new List<Type>(knownTypes);
                _tipos.Add(typeof(object[]));
                return base.CreateSerializer(type, name, ns, _tipos);
            }
        }
    }
}
