/*
 * Process-wide static settings and state shared across the app, including paths, version data,
 * token constants and a contract cache.
 */
using Nethereum.Contracts;
using System.Numerics;
using System.Collections.Generic;
using Web3Tool.DataModel;

namespace Web3Tool.FunClass
{
    public  class CoreFunType
    {
        /// <summary>
        /// Base folder for log files written by FileHelper.WriteLog, such as those from the version
        /// check.
        /// </summary>
        public static string exePath;
        public static string exePathUser;
        public static string resourcePath;
        public static string version = "1.00";
      
        public static string appType = "90";
        public static string CoinVersion = "api/apps/version";


        public static UserInfoEntity userInfoEntity;

        /// <summary>
        /// Filled by the main window's background version check and then read by other code, so it
        /// may still be null or a placeholder early on.
        /// </summary>
        public static VersionModel versionEnt;
        public static string versionUrl; //版本文件地址(WEB3TOOL_VERSION_URL), 为空时用代码里的地址

        /// <summary>
        /// Decimal can hold this 18e18 value exactly, which a double cannot guarantee.
        /// </summary>
        public static decimal approveMax = 18000000000000000000m;
        /// <summary>
        /// Wei per gwei: 1 gwei = 10^9 wei, so 5 gwei is 5 * gWeiUnit = 5,000,000,000 wei.
        /// </summary>
        public static BigInteger gWeiUnit = 1000000000;
        public const int swapExactTokensForTokens = 0; //LPPutUpModel.SwapType: 代币换代币
        public const int swapExactEthForTokens = 1; //LPPutUpModel.SwapType: 平台币换代币



        /// <summary>
        /// Maps an integer key to a ContractModel; it starts empty and is filled at runtime.
        /// </summary>
        public static Dictionary<int, Web3Tool.DataModel.ContractModel> dicChainTokenAddress = new Dictionary<int, Web3Tool.DataModel.ContractModel>();



        public static string GoPlusLabV1Url = "https://api.gopluslabs.io/api/v1/";     

    }
}
