/*
 * Declares the COM-visible contract, pinned by its Guid, that KSoMasim implements by forwarding
 * each call to the WCF service. Array-like arguments are typed object so COM variants can pass
 * through; the implementing class casts them to object[] before the service call.
 */
using System;
using System.Runtime.InteropServices;

namespace KSoMasimBD
{
    [ComVisible(true)]
    [Guid("A4C64886-9CEC-4963-A789-42128F374266")]
    public interface IKSoMasim
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int EjecutarConsulta(string pStSql, object pDataIn, int pI, out string pstError);
        int EnviarCorreo(object pDataIn, out object pDataOut, out string pstError);
    }
}
