/*
 * Declares the COM contract of KNmCtano, with arrays typed as Object so COM clients can pass
 * variants. The implementation needs Set_Appserver before any other call, and it keeps the
 * ProgramLogin input to log in again when it reconnects.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmCtanoBD
{
    [ComVisible(true)]
    [Guid("319FB3FF-C918-4693-A1BD-0B9912163AFE")]
    public interface IKNmCtano
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
