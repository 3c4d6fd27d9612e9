// Stand-in for the application server behind IKBeNivesWCF: no database or business rules, each answer is built from what the call sent.
using KBeNivesBD.ServiceReference;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class KBeNivesWCF : IKBeNivesWCF
    {
        private static ConcurrentDictionary<string, object> g_packets = new ConcurrentDictionary<string, object>();
        private object[] g_login;

        public static void Main(string[] args)
        {
            ServiceHost host = Host(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Host(int port, Type service = null)
        {
            ServiceHost host = new ServiceHost(service ?? typeof(KBeNivesWCF));
            host.AddServiceEndpoint(typeof(IKBeNivesWCF), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://localhost:{0}/{1}", port, typeof(IKBeNivesWCF).Name));
            host.Open();
            return host;
        }

        private static void Print(string operation, params object[] data)
        {
            Console.WriteLine(operation + ": " + string.Join(", ", data.Select(d => d is object[] ? "[" + string.Join(", ", (object[])d) + "]" : d)));
        }

        private void Received(string operation, params object[] data)
        {
            Print(operation, data);
            if (g_login == null)
                throw new FaultException(operation + ": no se ha iniciado sesion");
        }

        private static bool Empty(object[] data)
        {
            return data == null || data.Length == 0 || string.IsNullOrEmpty(Convert.ToString(data[0]));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            if (Empty(pDataIN))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            g_login = pDataIN;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)string.Format("{0}/{1}/{2} {3}", pStTipUsua, pStCodUsua, p, pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = Empty(pDataIN) ? "Sentencia SQL vacia" : "";
            return pStError.Length > 0 ? 1 : 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            g_packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object packet;
            RecsOut = g_packets.TryGetValue(ProviderName, out packet) ? Count : 0;
            OwnerData = CommandText;
            return packet ?? new byte[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            return string.Join(",", g_packets.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }
    }
}
