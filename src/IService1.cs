/*
 * Declares one web operation: a JSON POST to /CIS_Generation whose body binds to a ReqStruct and
 * whose string reply comes from the implementing service.
 */
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace CIS_Generation
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        [WebInvoke(Method = "POST",
      RequestFormat = WebMessageFormat.Json,          
      ResponseFormat = WebMessageFormat.Json,UriTemplate = "/CIS_Generation")]
        string CIS_Serv(ReqStruct req);
    }

    

}
