/*
 * Holds the rows of one token security check in an ObservableCollection, so a list bound to it
 * sees each row as it is added.
 */
using System.Collections.ObjectModel;

namespace Web3Tool.FunClass
{
    /// <summary>
    /// GoPlus 代币安全检测结果: 每个检测字段一条 TokenSecurityItemEntity
    /// </summary>
    public class TokenSecurityEntity
    {
        public ObservableCollection<TokenSecurityItemEntity> observableCollectionSecurityItems = new ObservableCollection<TokenSecurityItemEntity>();

        public TokenSecurityEntity()
        {
        }
    }
}
