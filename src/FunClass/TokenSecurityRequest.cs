/*
 * Stores a network id and contract address, and builds a relative request path from the network
 * id.
 */
namespace Web3Tool.FunClass
{
    public partial class TokenSecurityRequest
    {
        private string contractAddress;
        private string netWorkId;
        private string goTSecurityUrl = "token_security/";

        public TokenSecurityRequest(string netWorkId,string contractAddress)
        {
            this.contractAddress = contractAddress;
            this.netWorkId = netWorkId;
            // Appends once per instance, so a network id of "1" yields "token_security/1".
            goTSecurityUrl += netWorkId;
        }


    }
}
