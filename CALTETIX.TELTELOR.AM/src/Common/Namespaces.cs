// Namespaces that the providers' using lines name; no type in this program is declared in them.
namespace CALTETIX.TELTELOR.AM.Definition { }
namespace CALTETIX.TELTELOR.AM.WMIPRV { }
