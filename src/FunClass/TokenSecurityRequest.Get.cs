/*
 * Fetches a token's security report over HTTP and flattens the JSON object for one contract
 * address into name/value rows. A blank address, an empty response or a missing result entry each
 * return the collection untouched. A parse exception is logged rather than thrown, and whatever
 * rows were added before it are returned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Web3Tool.FunClass.HttpUtils;

namespace Web3Tool.FunClass
{
    public partial class TokenSecurityRequest
    {
        /// <summary>
        /// 请求 GoPlus token_security 接口:
        /// GET {GoPlusLabV1Url}token_security/{chainId}?contract_addresses={address}
        /// 返回 {"code":1,"message":"OK","result":{"0x...(小写地址)":{"token_name":"X",...}}},
        /// result 中该地址的每个字段生成一条 TokenSecurityItemEntity. 请求或解析失败时返回空集合.
        /// </summary>
        public TokenSecurityEntity GetTokenSecurity()
        {
            TokenSecurityEntity tokenSecurityEntity = new TokenSecurityEntity();
            if (string.IsNullOrEmpty(contractAddress))
            {
                return tokenSecurityEntity;
            }

            string address = contractAddress.Trim();
            string url = CoreFunType.GoPlusLabV1Url + goTSecurityUrl + "?contract_addresses=" + Uri.EscapeDataString(address);
            try
            {
                string json = HttpUtilManager.getInstance().requestHttpGet(url, "", null);
                if (string.IsNullOrEmpty(json))
                {
                    return tokenSecurityEntity;
                }

                JObject root = JObject.Parse(json);
                JObject result = root["result"] as JObject;
                if (result == null)
                {
                    return tokenSecurityEntity;
                }

                // Lowercasing is needed because the result keys are lowercase; a mixed-case
                // checksum address would otherwise miss its entry. The URL still carries the
                // address as trimmed.
                JObject token = result[address.ToLowerInvariant()] as JObject;
                if (token == null)
                {
                    return tokenSecurityEntity;
                }

                foreach (JProperty property in token.Properties())
                {
                    string value;
                    if (property.Value is JValue jValue)
                    {
                        // Scalars become plain text in the invariant culture: 0.05 stays "0.05" on
                        // any locale, a JSON true becomes "True", and JSON null becomes "". Nested
                        // arrays and objects take the else branch and are stored as compact JSON.
                        value = jValue.Value == null ? "" : Convert.ToString(jValue.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = property.Value.ToString(Formatting.None);
                    }
                    tokenSecurityEntity.observableCollectionSecurityItems.Add(new TokenSecurityItemEntity(property.Name, value));
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLog(CoreFunType.exePath, "GetTokenSecurity----" + ex.Message);
            }
            return tokenSecurityEntity;
        }
    }
}
