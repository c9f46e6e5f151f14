// Plays the COM client: Example.exe <base address> <service> <user> <password>
using System;
using System.Runtime.InteropServices;
using KNmCtanoBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The using block disposes the client when Main ends, even after a call that throws.
            using (KNmCtano kNmCtano = new KNmCtano())
            {
                // args[0] is the base address and args[1] the service name.
                kNmCtano.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // User and password go as a two-element array; 0 with an empty error means
                // accepted, as the tests expect, and the calls below run whatever the result.
                int resultado = kNmCtano.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + error);
                Mostrar("BuscarFechaServidor", () => kNmCtano.BuscarFechaServidor());
                Mostrar("EjecutarSQL", () =>
                {
                    object respuesta;
                    kNmCtano.EjecutarSQL(new object[] { "SELECT * FROM GN_EMPRE" }, out respuesta, out error);
                    // The reply is an object array; only its first element is printed.
                    return ((object[])respuesta)[0];
                });
            }
        }

        /// <summary>
        /// Only COMException, the form in which the tests see server faults, is caught, so such a
        /// failure is printed and Main goes on to the next call.
        /// </summary>
        private static void Mostrar(string llamada, Func<object> respuesta)
        {
            try
            {
                Console.WriteLine(llamada + ": " + respuesta());
            }
            catch (COMException e)
            {
                Console.WriteLine(llamada + ": COMException " + e.Message);
            }
        }
    }
}
