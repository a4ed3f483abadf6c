using System;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    # region Interface
    /// <summary>
    /// SMBIOS Type Structure
    /// </summary>
    public interface ISmbiosStructure
    {
        /// <summary>
        /// SMBIOS size
        /// </summary>
        int Size { get; }
        /// <summary>
        /// number of SMBIOS structures
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Pointer to Get SMBIOS Structure
        /// </summary>
        /// <param name="index">SMBIOS index</param>
        /// <returns>Pointer(IntPtr)</returns>
        IntPtr GetStructurePtr(int index);

        /// <summary>
        /// Data seted to SMBIOS Structure
        /// </summary>
        /// <param name="stp">Pointer</param>
        /// <param name="index">SMBIOS index</param>
        /// <returns>true:successful,false:failure</returns>
        bool SetStructurePtr(IntPtr stp, int index);
    }
    #endregion
}
