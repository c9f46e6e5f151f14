// Stand-in for the application server, the product's whole back end, which is not rebuilt here.
// It publishes KNmCtanoWCF under the base address it is given, checks ProgramLogin against the
// users given at start, answers BuscarFechaServidor with its own clock and echoes every other
// call: the operation's name and what it received, printed on the console and sent back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmCtanoBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmCtanoWCF : IKNmCtanoWCF
    {
        /// <summary>
        /// user=password pairs accepted by ProgramLogin, set by the last Iniciar.
        /// </summary>
        private static Dictionary<string, string> usuarios = new Dictionary<string, string>();

        private bool sesionIniciada;

        /// <summary>
        /// Opens the service KNmCtanoWCF under the base address, accepting the users given as
        /// "user=password", and returns the open host.
        /// </summary>
        public static ServiceHost Iniciar(string direccion, IEnumerable<string> pares)
        {
            usuarios = pares.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            ServiceHost host = new ServiceHost(typeof(KNmCtanoWCF), new Uri(direccion));
            host.AddServiceEndpoint(typeof(IKNmCtanoWCF), new NetTcpBinding(SecurityMode.None), "KNmCtanoWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Iniciar(args[0], args.Skip(1));
            Console.WriteLine("Servidor de aplicaciones escuchando en " + args[0] + "KNmCtanoWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
                return "[" + string.Join(";", arreglo.Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Fails the call unless this session has logged in; else prints and returns the echo.
        /// </summary>
        private string Eco(string operacion, params object[] recibido)
        {
            if (!sesionIniciada)
                throw new FaultException("Sesión no iniciada");
            string texto = operacion + "(" + string.Join(", ", recibido.Select(Texto)) + ")";
            Console.WriteLine(texto);
            return texto;
        }

        private static int Cuenta(object[] arreglo)
        {
            return arreglo == null ? 0 : arreglo.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN != null && pDataIN.Length >= 2 && pDataIN[0] != null
                && usuarios.TryGetValue(pDataIN[0].ToString(), out clave) && Equals(clave, pDataIN[1]))
            {
                sesionIniciada = true;
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Eco("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string texto = Eco("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Cuenta(Params);
            return texto;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Eco("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Eco("AS_GetProviderNames");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Eco("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Eco("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Eco("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco("Generic", (object)pDataIN) };
            return Cuenta(pDataIN);
        }

        public DateTime BuscarFechaServidor()
        {
            Eco("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Eco("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Eco("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Eco("GenerarRMT", (object)pDataIN);
            return Cuenta(pDataIN);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Eco("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Eco("EjecutarSQL", (object)pDataIN) };
            pStError = "";
            return Cuenta(pDataIN);
        }
    }
}
