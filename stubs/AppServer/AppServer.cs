// Stand-in for the application server, which can't be had here: a plain program that answers the
// IKSoMasimWCF contract on net.tcp://127.0.0.1:{port}/IKSoMasimWCF, computing each answer from the
// request or from what earlier requests stored. Run: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KSoMasimBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKSoMasimWCF
    {
        /// <summary>One line a call: the operation and its arguments.</summary>
        public static readonly List<string> Calls = new List<string>();
        static readonly Dictionary<string, object> packets = new Dictionary<string, object>();
        static readonly Dictionary<string, string> commands = new Dictionary<string, string>();
        static int sessions;

        readonly int session = Interlocked.Increment(ref sessions);
        string user;
        object company;

        public static ServiceHost Start(int port, Type service = null)
        {
            ServiceHost host = new ServiceHost(service ?? typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKSoMasimWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKSoMasimWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        static void Log(string operation, params object[] args)
        {
            string line = operation + "(" + string.Join(", ", args.Select(Show)) + ")";
            lock (Calls)
                Calls.Add(line);
            Console.WriteLine(line);
        }

        static string Show(object value)
        {
            if (value is object[] items)
                return "{" + string.Join(", ", items.Select(Show)) + "}";
            if (value is byte[] bytes)
                return "byte[" + bytes.Length + "]";
            return Convert.ToString(value);
        }

        static bool Empty(object[] data)
        {
            return data == null || data.Length == 0 || string.IsNullOrEmpty(Convert.ToString(data[0]));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            pDataOUT = new object[0];
            if (Empty(pDataIN))
            {
                pStError = "Usuario requerido";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pStError = "";
            pDataOUT = new object[] { user, session };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            pDataOUT = new object[0];
            if (Empty(pDataIN))
            {
                pStError = "SQL requerido";
                return 1;
            }
            pStError = "";
            pDataOUT = pDataIN;
            return 0;
        }

        public int EjecutarConsulta(string pStSql, object[] pDataIn, int pI, out string pstError)
        {
            Log("EjecutarConsulta", pStSql, pDataIn, pI);
            if (string.IsNullOrEmpty(pStSql))
            {
                pstError = "SQL requerido";
                return 1;
            }
            pstError = "";
            return pDataIn.Length;
        }

        public int EnviarCorreo(object[] pDataIn, out object[] pDataOut, out string pstError)
        {
            Log("EnviarCorreo", (object)pDataIn);
            pDataOut = new object[0];
            if (Empty(pDataIn))
            {
                pstError = "Destinatario requerido";
                return 1;
            }
            pstError = "";
            pDataOut = new object[] { pDataIn[0] };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (packets)
                packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (packets)
            {
                if (!packets.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                RecsOut = 1;
                return packets[ProviderName];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (commands)
                commands[ProviderName] = CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            lock (commands)
                return commands.ContainsKey(ProviderName) ? commands[ProviderName] : "";
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (packets)
                return string.Join(",", packets.Keys);
        }
    }
}
