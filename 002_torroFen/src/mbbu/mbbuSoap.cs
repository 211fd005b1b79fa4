namespace torroFen.mbbu {
    using System.Xml.Serialization;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Ink;
    using System.Windows.Resources;
    using System.Windows.Automation.Peers;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://torrofen.example/", ConfigurationName="mbbu.mbbuSoap")]
    public interface mbbuSoap {
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://torrofen.example/sendMail", ReplyAction="*")]
        System.IAsyncResult BeginsendMail(sendMailRequest request, System.AsyncCallback callback, object asyncState);
        
        sendMailResponse EndsendMail(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://torrofen.example/exportData", ReplyAction="*")]
        System.IAsyncResult BeginexportData(exportDataRequest request, System.AsyncCallback callback, object asyncState);
        
        exportDataResponse EndexportData(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://torrofen.example/getrestore", ReplyAction="*")]
        System.IAsyncResult Begingetrestore(getrestoreRequest request, System.AsyncCallback callback, object asyncState);
        
        getrestoreResponse Endgetrestore(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://torrofen.example/getPrice", ReplyAction="*")]
        System.IAsyncResult BegingetPrice(getPriceRequest request, System.AsyncCallback callback, object asyncState);
        
        getPriceResponse EndgetPrice(System.IAsyncResult result);
    }
}
