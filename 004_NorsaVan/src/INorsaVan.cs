using System;
using System.ServiceModel;

namespace NorsaVan
{
    /// <summary>
    /// The operations the LCD service offers to other processes over its WCF host.
    /// </summary>
    [ServiceContract]
    public interface INorsaVan
    {
        [OperationContract]
        void AlertRaised(String AlertId);

        [OperationContract]
        void AlertCleared(String AlertId);
    }
}
