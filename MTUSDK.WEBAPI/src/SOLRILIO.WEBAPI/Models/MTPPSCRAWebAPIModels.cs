using System.ServiceModel;

namespace SOLRILIO.WEBAPI
{
    #region API Mothod Signatures

    #endregion
}
