namespace torroFen.ws {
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
    [ServiceContractAttribute(ConfigurationName="ws.appSoap")]
    public interface appSoap {
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/aget", ReplyAction="*")]
        System.IAsyncResult Beginaget(agetRequest request, System.AsyncCallback callback, object asyncState);
        
        agetResponse Endaget(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/adget", ReplyAction="*")]
        System.IAsyncResult Beginadget(adgetRequest request, System.AsyncCallback callback, object asyncState);
        
        adgetResponse Endadget(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/cilsah", ReplyAction="*")]
        System.IAsyncResult Begincilsah(cilsahRequest request, System.AsyncCallback callback, object asyncState);
        
        cilsahResponse Endcilsah(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/cilger", ReplyAction="*")]
        System.IAsyncResult Begincilger(cilgerRequest request, System.AsyncCallback callback, object asyncState);
        
        cilgerResponse Endcilger(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/survey", ReplyAction="*")]
        System.IAsyncResult Beginsurvey(surveyRequest request, System.AsyncCallback callback, object asyncState);
        
        surveyResponse Endsurvey(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getother", ReplyAction="*")]
        System.IAsyncResult Begingetother(getotherRequest request, System.AsyncCallback callback, object asyncState);
        
        getotherResponse Endgetother(System.IAsyncResult result);
    }
}
