// Stand-in for the application server that serves IKNmActpaWCF: a small net.tcp host whose
// answers are computed from each call and from what earlier calls stored. Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmActpaBD.ServiceReference;

namespace KNmActpaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmActpaWCF : IKNmActpaWCF
    {
        // Proveedores compartidos por todas las sesiones: nombre -> registros, y sus parametros.
        private static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();

        private string user;
        private string company;
        private int? process;

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmActpaWCF));
            host.AddServiceEndpoint(typeof(IKNmActpaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmActpaWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            ServiceHost host = Open(port);
            Console.WriteLine("KNmActpaWCF escuchando en " + host.Description.Endpoints[0].Address);
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
        }

        private static void Log(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + " " + string.Join(" | ", inputs.Select(Show)));
        }

        private static string Show(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value).Replace("\n", " / ");
            if (value is object[])
                return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return Convert.ToString(value);
        }

        private static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        private static string[] Records(object packet)
        {
            string text = packet is byte[] ? Encoding.UTF8.GetString((byte[])packet) : Convert.ToString(packet);
            return text.Length == 0 ? new string[0] : text.Split('\n');
        }

        private static List<string> Provider(string name)
        {
            List<string> records;
            if (!providers.TryGetValue(name, out records))
                throw new FaultException("Proveedor desconocido: " + name);
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta);
            lock (providers)
            {
                List<string> records;
                if (!providers.TryGetValue(ProviderName, out records))
                    providers[ProviderName] = records = new List<string>();
                records.AddRange(Records(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, CommandText, Params);
            lock (providers)
            {
                List<string> records = Provider(ProviderName);
                string[] taken = (Count < 0 ? records : records.Take(Count)).ToArray();
                RecsOut = taken.Length;
                return Packet(taken);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Packet(Data.Select(Convert.ToString));
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (providers)
                return Packet(providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            lock (providers)
            {
                object kept;
                return providerParams.TryGetValue(ProviderName, out kept) ? kept : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            lock (providers)
                return Packet(new[] { Provider(ProviderName)[Convert.ToInt32(Row)] });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            lock (providers)
            {
                providerParams[ProviderName] = Params;
                List<string> records;
                OwnerData = providers.TryGetValue(ProviderName, out records) ? records.Count : 0;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            string login = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (login.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Se requiere un usuario";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg, user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            pDataOUT = pArrPrograma.Select(code => (object)(Path.Combine(folder, code + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            string sql = Convert.ToString(pDataIN[0]);
            if (sql.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "No hay sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { sql, user };
            pStError = "";
            return 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Log("Procesar", pDataIn);
            process = pDataIn.Length;
            pDataOut = new object[] { process.Value };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Log("Progreso", pDataIn);
            pDataOut = new object[] { process ?? 0 };
            pStError = "";
            return process.HasValue ? 100 : 0;
        }
    }
}
