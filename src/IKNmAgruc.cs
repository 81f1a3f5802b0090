/*
 * Declares the COM-visible contract that KNmAgruc implements: channel setup through Set_Appserver,
 * then login, generic calls, SQL execution and server lookups, all exchanged as COM-friendly
 * object and string values.
 */
using System;

namespace KNmAgrucBD
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("2318FD2C-2E49-44B1-B1EB-C30317119223")]
    public interface IKNmAgruc
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// KNmAgruc treats a return value of 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
