/*
 * Holds static helpers for a Web3 tool: per-chain tables that map a numeric network id to contract
 * addresses, a password-style text check, the first network adapter's hardware address, Unix-epoch
 * conversions and JSON deserialization, plus string AES encryption in a separate class.
 * GetMultiSendAddress builds a fresh ContractModel on each call. ChainTokenAddress instead fills
 * the shared static table CoreFunType.dicChainTokenAddress, so lookups there see these entries
 * only after it has run. AesEncrypt and AesDecrypt use the same key handling, cipher mode and
 * padding, so text from one can be read back only through the other with the same key.
 */
using System;
using System.Net.NetworkInformation;
using System.Linq;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using Web3Tool.DataModel;

namespace Web3Tool.FunClass
{
    public class CoreFunUtils
    {
        /// <summary>
        /// Every member is static, so an instance gives access to nothing extra.
        /// </summary>
        public CoreFunUtils()
        {
  
        }

        #region Multi-Send Contract

        ///<summary>
        ///Multi-Chain MultiSend Contract address. 
        ///</summary>
        public static ContractModel GetMultiSendAddress(int networkId)
        {

            // A new model per call lets callers change the result without affecting later lookups;
            // an unmatched networkId returns it with Address and Type left at ContractModel's
            // defaults.
            ContractModel mode = new ContractModel();
            // Only some chains set Type to 721 and the rest leave it at its default, so callers
            // that branch on Type see two groups of chains.
            switch (networkId)
            {
                case 128:
                    mode.Address = "0x13f37baded8d439eadab8c4f798205390b64773e";
                    mode.Type = 721;
                    break;
                case 56: // BSCNet
                    mode.Address = "0xf84DA3f3f7F91384e2CedD425363e71972B62d9C";
                    mode.Type = 721;
                    break;
                case 66:
                    mode.Address = "0x79593e894c808155d99e683ef2bafa5d1661fb1e";
                    mode.Type = 721;
                    break;
                case 1: // Ethereum
                    mode.Address = "0x79593E894C808155D99e683ef2BAFa5D1661fb1E";
                    break;
                case 5: // Goerli
                    mode.Address = "0x61498f966d2fecd8d673e097895ec0d025c84e6f";
                    break;
                case 137: // Polygon Mainnet
                    mode.Address = "0x79593E894C808155D99e683ef2BAFa5D1661fb1E";
                    mode.Type = 721;
                    break;

                case 256: // HecoTestnet
                    mode.Address = "0x9ec7f769250a9e3c2598b2dae9618f585d1babfc";
                    break;
                case 20181205: // Base Mainnet
                    mode.Address = "0x94bB35F065f055cFc3E9F64b9e57FB2BD743bEc7";
                    break;
                case 97: // BSCTestNet
                    mode.Address = "0xba7c2cf7d2e1ed3532b01012c1a5b9911f9385d9";
                    mode.Type = 721;
                    break;
                case 12133: // DotTestNet
                    mode.Address = "0x48294399356868e1e9acfc964380256e426bbb89";
                    break;

                case 10001: // ETHW
                    mode.Address = "0x61498f966D2FecD8D673e097895ec0D025c84E6f";
                    mode.Type = 721;
                    break;

                case 5500:
                    mode.Address = "0x94bb35f065f055cfc3e9f64b9e57fb2bd743bec7";
                    break;
                case 201022:
                    mode.Address = "0x79593E894C808155D99e683ef2BAFa5D1661fb1E";
                    break;

                case 1116:
                    mode.Address = "0x48E18FcDd4519AD9cb09ccA14B3f0856BB659278";
                    mode.Type = 721;
                    break;

                case 42161:
                    mode.Address = "0x79593E894C808155D99e683ef2BAFa5D1661fb1E";
                    break;

                case 421613:
                    mode.Address = "0xfcf8146e5a3bfdabf4f0dffd8443b4c20f52e3e5";
                    break;
                case 10:
                    mode.Address = "0xfcf8146e5a3bfdabf4f0dffd8443b4c20f52e3e5";
                    break;
                case 420:
                    mode.Address = "0x71eb376c6a832e18371a635950799ebaf98ce308";
                    break;
            }
            return mode;
        }
        #endregion

        #region Init Token Address
        public static void ChainTokenAddress()
        {
            // Each chain gets its own ContractModel; reusing one instance would leave every key
            // pointing at the same object, holding the last address assigned.
            ContractModel mode = new ContractModel();

            // Only Address is set here, unlike GetMultiSendAddress, which also sets Type for some
            // chains.
            mode.Address = "0x5545153ccfca01fbd7dd11c0b23ba694d9509a6f"; // heco HT token address
            // Ten chain ids are added through Add on every call, so a second call adds the same
            // keys again.
            CoreFunType.dicChainTokenAddress.Add(128, mode);

            mode = new ContractModel();
            mode.Address = "0xbb4CdB9CBd36B01bD1cBaEBF2De08d9173bc095c"; // BSC WBNB token address
            CoreFunType.dicChainTokenAddress.Add(56, mode);

            mode = new ContractModel();
            mode.Address = "0xae13d989daC2f0dEbFf460aC112a837C89BAa7cd"; // BSCTest WBNB token address
            CoreFunType.dicChainTokenAddress.Add(97, mode);

            mode = new ContractModel();
            mode.Address = "0x8f8526dbfd6e38e3d8307702ca8469bae6c56c15";
            CoreFunType.dicChainTokenAddress.Add(66, mode);

            mode = new ContractModel();
            mode.Address = "0x0d500b1d8e8ef31e21c99d1db9a6444d3adf1270"; // Polygon WMATIC token address
            CoreFunType.dicChainTokenAddress.Add(137, mode);

            mode = new ContractModel();
            mode.Address = "0xC02aaA39b223FE8D0A0e5C4F27eAD9083C756Cc2"; // Ethereum WETH token address
            CoreFunType.dicChainTokenAddress.Add(1, mode);

            mode = new ContractModel();
            mode.Address = "0x835F6dF988B6f51c9477D49e96aDBbc644ba97a2"; // BaseMainnet WGO token address
            CoreFunType.dicChainTokenAddress.Add(20181205, mode);

            mode = new ContractModel();
            mode.Address = "0xF8a3faA00B673A4ef0F247C9894E9B2A0bDDDF57"; // DotTestnet WPHA token address
            CoreFunType.dicChainTokenAddress.Add(12133, mode);

            mode = new ContractModel();
            mode.Address = "0xC02aaA39b223FE8D0A0e5C4F27eAD9083C756Cc2"; //ETHW 
            CoreFunType.dicChainTokenAddress.Add(10001, mode);
            
            mode = new ContractModel();
            mode.Address = "0xe39Ab88f8A4777030A534146A9Ca3B52bd5D43A3";
            CoreFunType.dicChainTokenAddress.Add(421613, mode);
            
        }
        #endregion

        #region Base
        /// <summary>
        /// 检验字符是否有效
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsNumAndEnCh(string input)
        {
            // The pattern has no ^ or $ anchors, so IsMatch succeeds when, at some position, a
            // digit and a letter both appear later on that line and at least 8 characters follow;
            // "abc12345" matches, "abcdefgh" does not, and a 40-character line with a digit and a
            // letter still matches.
            Regex regex = new Regex(@"
    (?=.*[0-9])                     #必须包含数字
    (?=.*[a-zA-Z])                  #必须包含小写或大写字母
    
    .{8,30}                         #至少8个字符，最多30个字符
    ", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

            // A null input makes IsMatch throw ArgumentNullException rather than return false.
            return regex.IsMatch(input);
        }
        public static string GetMacByNetworkInterface()
        {
            // Takes whichever interface the OS lists first, which may be loopback or a virtual
            // adapter; with no interfaces at all, the ?. chain returns null.
            NetworkInterface network = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();
            var macStr = network?.GetPhysicalAddress()?.ToString();
            // PhysicalAddress.ToString gives the bytes as uppercase hex digits with no separators,
            // twelve characters for a six-byte address, or an empty string when the adapter has
            // none.
            return macStr;
        }

        #region Time operation
        //将C#中的DateTime时间格式转换为Unix时间戳格式

        public static long GetMillis(DateTime dt)
        {
            // The epoch value has Kind Unspecified, but only its Ticks are used, so it acts as
            // midnight UTC.
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // A tick is 100 ns, so 10000 ticks make one millisecond: one second after the epoch is
            // 10,000,000 ticks, giving 1000.
            return ((dt.ToUniversalTime().Ticks - startTime.Ticks) / 10000);            //除10000调整为13位 
        }

        public static long GetSeconds(DateTime dt)
        {
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Integer division truncates, so 1.9 s after the epoch gives 1; times before 1970 give
            // negative values.
            return ((dt.ToUniversalTime().Ticks - startTime.Ticks) / 10000 / 1000);
        }

        #endregion

        #region Json operation
        public static object JsonToObject(string jsonString, object obj)
        {
            // Null or empty text returns null without touching obj.
            if (string.IsNullOrEmpty(jsonString))
                return null;

            // Text under 20 characters is treated as no data and returns null without parsing, so
            // short valid JSON such as {} is never deserialized.
            if (jsonString.Length < 20)
                return null;

            // obj only supplies the target type and its contents are ignored; a null obj throws
            // here. The caller must cast the returned object to that type.
            DataContractJsonSerializer js = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            // Malformed JSON makes ReadObject throw rather than return null.
            return js.ReadObject(ms);
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// AES加密解密字符串帮助类
    /// </summary>
    public class AESHelper
    {
        /// <summary>
        /// AES 加密字符串
        /// </summary>
        /// <param name="str">需要加密字符串</param>
        /// <param name="key">32位秘钥</param>
        /// <returns>加密后字符串</returns>
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input returns null rather than the encryption of an empty string.
            if (string.IsNullOrEmpty(str))
                return null;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            // The key bytes are the UTF-8 encoding of key, so a 32-character ASCII key gives a
            // 256-bit key; any length other than 16, 24 or 32 bytes makes the Key setter throw,
            // and here that exception reaches the caller.
            var rm = new RijndaelManaged()
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 pads to whole 16-byte blocks: "hello" is 5 bytes, padded to 16, which Base64
            // then writes as 24 characters.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES 解密字符串
        /// </summary>
        /// <param name="str">需要解密字符串</param>
        /// <param name="key">32位秘钥</param>
        /// <returns>解密后字符串</returns>
        public static ChainResultModel AesDecrypt(string str, string key)
        {
            // Unlike AesEncrypt, failures come back in State instead of as exceptions: 90000 for
            // empty input, 5 for any caught exception and 1 for success.
            ChainResultModel modelResult = new ChainResultModel();
            if (string.IsNullOrEmpty(str))
            {
                modelResult.State = 90000;
                return modelResult;
            }

            try
            {
                // Input that is not valid Base64 throws FormatException here and lands in the
                // catch below.
                byte[] toDecryptArray = Convert.FromBase64String(str);
                var rm = new RijndaelManaged()
                {
                    Key = Encoding.UTF8.GetBytes(key),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform cTransform = rm.CreateDecryptor();
                // A wrong key or altered ciphertext usually fails the PKCS7 padding check at this
                // step.
                byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                modelResult.State = 1;
                modelResult.StrValue = Encoding.UTF8.GetString(resultArray);
                return modelResult;
            }
            catch (Exception ex)
            {
                // ErrorMessage carries the exception text, while StrValue stays unset.
                modelResult.State = 5;
                modelResult.ErrorMessage = ex.Message;
                return modelResult;
            }

        }
    }
}
