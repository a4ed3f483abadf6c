using System.ComponentModel;
using System.Management.Instrumentation;

namespace TALBEZO.AS.Provider.GWA
{
    /// <summary>
    /// インストーラーのユーティリティ クラス
    /// </summary>
    [RunInstaller(true)]
    public class MyInstaller : DefaultManagementInstaller
    {
        /// <summary>
        /// インストーラのユーティリティ クラスのインスタンスを初期化する
        /// </summary>
        public MyInstaller()
        {
        }
    }
}
