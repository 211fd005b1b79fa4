using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;
using System.Net;


namespace torroFen.ws {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class appSoapClient : System.ServiceModel.ClientBase<appSoap>, appSoap {
        
        private BeginOperationDelegate onBeginagetDelegate;
        
        private EndOperationDelegate onEndagetDelegate;
        
        private System.Threading.SendOrPostCallback onagetCompletedDelegate;
        
        private BeginOperationDelegate onBeginadgetDelegate;
        
        private EndOperationDelegate onEndadgetDelegate;
        
        private System.Threading.SendOrPostCallback onadgetCompletedDelegate;
        
        private BeginOperationDelegate onBegincilsahDelegate;
        
        private EndOperationDelegate onEndcilsahDelegate;
        
        private System.Threading.SendOrPostCallback oncilsahCompletedDelegate;
        
        private BeginOperationDelegate onBegincilgerDelegate;
        
        private EndOperationDelegate onEndcilgerDelegate;
        
        private System.Threading.SendOrPostCallback oncilgerCompletedDelegate;
        
        private BeginOperationDelegate onBeginsurveyDelegate;
        
        private EndOperationDelegate onEndsurveyDelegate;
        
        private System.Threading.SendOrPostCallback onsurveyCompletedDelegate;
        
        private BeginOperationDelegate onBegingetotherDelegate;
        
        private EndOperationDelegate onEndgetotherDelegate;
        
        private System.Threading.SendOrPostCallback ongetotherCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public appSoapClient() : 
                base(appSoapClient.GetDefaultBinding(), appSoapClient.GetDefaultEndpointAddress()) {
            // The app calls CloseAsync right after a call, as on Silverlight, where the close waited
            // for the pending call. This WCF waits only for calls made on an open channel, so the
            // client is opened here (an http channel opens without going on the wire).
            this.Open();
        }
        
        public appSoapClient(string endpointConfigurationName) : 
                base(appSoapClient.GetDefaultBinding(), appSoapClient.GetDefaultEndpointAddress()) {
        }
        
        public appSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(appSoapClient.GetDefaultBinding(), new System.ServiceModel.EndpointAddress(remoteAddress)) {
        }
        
        public appSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(appSoapClient.GetDefaultBinding(), remoteAddress) {
        }
        
        public appSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpC" +
                            "ookieContainerBindingElement.");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Beginaget(agetRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginaget(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Beginaget(int cId, string ver, System.AsyncCallback callback, object asyncState) {
            agetRequest inValue = new agetRequest();
            inValue.Body = new agetRequestBody();
            inValue.Body.cId = cId;
            inValue.Body.ver = ver;
            return ((appSoap)(this)).Beginaget(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        agetResponse appSoap.Endaget(System.IAsyncResult result) {
            return base.Channel.Endaget(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string Endaget(System.IAsyncResult result, out string uri, out bool PP, out string sale, out string ppID) {
            agetResponse retVal = ((appSoap)(this)).Endaget(result);
            uri = retVal.Body.uri;
            PP = retVal.Body.PP;
            sale = retVal.Body.sale;
            ppID = retVal.Body.ppID;
            return retVal.Body.agetResult;
        }
        
        private System.IAsyncResult OnBeginaget(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int cId = ((int)(inValues[0]));
            string ver = ((string)(inValues[1]));
            return this.Beginaget(cId, ver, callback, asyncState);
        }
        
        private object[] OnEndaget(System.IAsyncResult result) {
            string uri = base.GetDefaultValueForInitialization<string>();
            bool PP = base.GetDefaultValueForInitialization<bool>();
            string sale = base.GetDefaultValueForInitialization<string>();
            string ppID = base.GetDefaultValueForInitialization<string>();
            string retVal = this.Endaget(result, out uri, out PP, out sale, out ppID);
            return new object[] {
                    uri,
                    PP,
                    sale,
                    ppID,
                    retVal};
        }
        
        private void OnagetCompleted(object state) {
            if ((this.agetCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.agetCompleted(this, new agetCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<agetCompletedEventArgs> agetCompleted;
        
        public void agetAsync(int cId, string ver) {
            this.agetAsync(cId, ver, null);
        }
        
        public void agetAsync(int cId, string ver, object userState) {
            if ((this.onBeginagetDelegate == null)) {
                this.onBeginagetDelegate = new BeginOperationDelegate(this.OnBeginaget);
            }
            if ((this.onEndagetDelegate == null)) {
                this.onEndagetDelegate = new EndOperationDelegate(this.OnEndaget);
            }
            if ((this.onagetCompletedDelegate == null)) {
                this.onagetCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnagetCompleted);
            }
            base.InvokeAsync(this.onBeginagetDelegate, new object[] {
                        cId,
                        ver}, this.onEndagetDelegate, this.onagetCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Beginadget(adgetRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginadget(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Beginadget(int cId, int size, string ver, System.AsyncCallback callback, object asyncState) {
            adgetRequest inValue = new adgetRequest();
            inValue.Body = new adgetRequestBody();
            inValue.Body.cId = cId;
            inValue.Body.size = size;
            inValue.Body.ver = ver;
            return ((appSoap)(this)).Beginadget(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        adgetResponse appSoap.Endadget(System.IAsyncResult result) {
            return base.Channel.Endadget(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] Endadget(System.IAsyncResult result, out string uri, out bool PP, out string sale, out string ppID) {
            adgetResponse retVal = ((appSoap)(this)).Endadget(result);
            uri = retVal.Body.uri;
            PP = retVal.Body.PP;
            sale = retVal.Body.sale;
            ppID = retVal.Body.ppID;
            return retVal.Body.adgetResult;
        }
        
        private System.IAsyncResult OnBeginadget(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int cId = ((int)(inValues[0]));
            int size = ((int)(inValues[1]));
            string ver = ((string)(inValues[2]));
            return this.Beginadget(cId, size, ver, callback, asyncState);
        }
        
        private object[] OnEndadget(System.IAsyncResult result) {
            string uri = base.GetDefaultValueForInitialization<string>();
            bool PP = base.GetDefaultValueForInitialization<bool>();
            string sale = base.GetDefaultValueForInitialization<string>();
            string ppID = base.GetDefaultValueForInitialization<string>();
            byte[] retVal = this.Endadget(result, out uri, out PP, out sale, out ppID);
            return new object[] {
                    uri,
                    PP,
                    sale,
                    ppID,
                    retVal};
        }
        
        private void OnadgetCompleted(object state) {
            if ((this.adgetCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.adgetCompleted(this, new adgetCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<adgetCompletedEventArgs> adgetCompleted;
        
        public void adgetAsync(int cId, int size, string ver) {
            this.adgetAsync(cId, size, ver, null);
        }
        
        public void adgetAsync(int cId, int size, string ver, object userState) {
            if ((this.onBeginadgetDelegate == null)) {
                this.onBeginadgetDelegate = new BeginOperationDelegate(this.OnBeginadget);
            }
            if ((this.onEndadgetDelegate == null)) {
                this.onEndadgetDelegate = new EndOperationDelegate(this.OnEndadget);
            }
            if ((this.onadgetCompletedDelegate == null)) {
                this.onadgetCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnadgetCompleted);
            }
            base.InvokeAsync(this.onBeginadgetDelegate, new object[] {
                        cId,
                        size,
                        ver}, this.onEndadgetDelegate, this.onadgetCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Begincilsah(cilsahRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Begincilsah(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Begincilsah(string ved, int edoc, System.AsyncCallback callback, object asyncState) {
            cilsahRequest inValue = new cilsahRequest();
            inValue.Body = new cilsahRequestBody();
            inValue.Body.ved = ved;
            inValue.Body.edoc = edoc;
            return ((appSoap)(this)).Begincilsah(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        cilsahResponse appSoap.Endcilsah(System.IAsyncResult result) {
            return base.Channel.Endcilsah(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool Endcilsah(System.IAsyncResult result) {
            cilsahResponse retVal = ((appSoap)(this)).Endcilsah(result);
            return retVal.Body.cilsahResult;
        }
        
        private System.IAsyncResult OnBegincilsah(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ved = ((string)(inValues[0]));
            int edoc = ((int)(inValues[1]));
            return this.Begincilsah(ved, edoc, callback, asyncState);
        }
        
        private object[] OnEndcilsah(System.IAsyncResult result) {
            bool retVal = this.Endcilsah(result);
            return new object[] {
                    retVal};
        }
        
        private void OncilsahCompleted(object state) {
            if ((this.cilsahCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.cilsahCompleted(this, new cilsahCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<cilsahCompletedEventArgs> cilsahCompleted;
        
        public void cilsahAsync(string ved, int edoc) {
            this.cilsahAsync(ved, edoc, null);
        }
        
        public void cilsahAsync(string ved, int edoc, object userState) {
            if ((this.onBegincilsahDelegate == null)) {
                this.onBegincilsahDelegate = new BeginOperationDelegate(this.OnBegincilsah);
            }
            if ((this.onEndcilsahDelegate == null)) {
                this.onEndcilsahDelegate = new EndOperationDelegate(this.OnEndcilsah);
            }
            if ((this.oncilsahCompletedDelegate == null)) {
                this.oncilsahCompletedDelegate = new System.Threading.SendOrPostCallback(this.OncilsahCompleted);
            }
            base.InvokeAsync(this.onBegincilsahDelegate, new object[] {
                        ved,
                        edoc}, this.onEndcilsahDelegate, this.oncilsahCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Begincilger(cilgerRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Begincilger(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Begincilger(string ved, int edoc, string sign, System.AsyncCallback callback, object asyncState) {
            cilgerRequest inValue = new cilgerRequest();
            inValue.Body = new cilgerRequestBody();
            inValue.Body.ved = ved;
            inValue.Body.edoc = edoc;
            inValue.Body.sign = sign;
            return ((appSoap)(this)).Begincilger(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        cilgerResponse appSoap.Endcilger(System.IAsyncResult result) {
            return base.Channel.Endcilger(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool Endcilger(System.IAsyncResult result) {
            cilgerResponse retVal = ((appSoap)(this)).Endcilger(result);
            return retVal.Body.cilgerResult;
        }
        
        private System.IAsyncResult OnBegincilger(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ved = ((string)(inValues[0]));
            int edoc = ((int)(inValues[1]));
            string sign = ((string)(inValues[2]));
            return this.Begincilger(ved, edoc, sign, callback, asyncState);
        }
        
        private object[] OnEndcilger(System.IAsyncResult result) {
            bool retVal = this.Endcilger(result);
            return new object[] {
                    retVal};
        }
        
        private void OncilgerCompleted(object state) {
            if ((this.cilgerCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.cilgerCompleted(this, new cilgerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<cilgerCompletedEventArgs> cilgerCompleted;
        
        public void cilgerAsync(string ved, int edoc, string sign) {
            this.cilgerAsync(ved, edoc, sign, null);
        }
        
        public void cilgerAsync(string ved, int edoc, string sign, object userState) {
            if ((this.onBegincilgerDelegate == null)) {
                this.onBegincilgerDelegate = new BeginOperationDelegate(this.OnBegincilger);
            }
            if ((this.onEndcilgerDelegate == null)) {
                this.onEndcilgerDelegate = new EndOperationDelegate(this.OnEndcilger);
            }
            if ((this.oncilgerCompletedDelegate == null)) {
                this.oncilgerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OncilgerCompleted);
            }
            base.InvokeAsync(this.onBegincilgerDelegate, new object[] {
                        ved,
                        edoc,
                        sign}, this.onEndcilgerDelegate, this.oncilgerCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Beginsurvey(surveyRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginsurvey(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Beginsurvey(int app, string op, System.AsyncCallback callback, object asyncState) {
            surveyRequest inValue = new surveyRequest();
            inValue.Body = new surveyRequestBody();
            inValue.Body.app = app;
            inValue.Body.op = op;
            return ((appSoap)(this)).Beginsurvey(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        surveyResponse appSoap.Endsurvey(System.IAsyncResult result) {
            return base.Channel.Endsurvey(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void Endsurvey(System.IAsyncResult result) {
            ((appSoap)(this)).Endsurvey(result);
        }
        
        private System.IAsyncResult OnBeginsurvey(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int app = ((int)(inValues[0]));
            string op = ((string)(inValues[1]));
            return this.Beginsurvey(app, op, callback, asyncState);
        }
        
        private object[] OnEndsurvey(System.IAsyncResult result) {
            this.Endsurvey(result);
            return null;
        }
        
        private void OnsurveyCompleted(object state) {
            if ((this.surveyCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.surveyCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> surveyCompleted;
        
        public void surveyAsync(int app, string op) {
            this.surveyAsync(app, op, null);
        }
        
        public void surveyAsync(int app, string op, object userState) {
            if ((this.onBeginsurveyDelegate == null)) {
                this.onBeginsurveyDelegate = new BeginOperationDelegate(this.OnBeginsurvey);
            }
            if ((this.onEndsurveyDelegate == null)) {
                this.onEndsurveyDelegate = new EndOperationDelegate(this.OnEndsurvey);
            }
            if ((this.onsurveyCompletedDelegate == null)) {
                this.onsurveyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnsurveyCompleted);
            }
            base.InvokeAsync(this.onBeginsurveyDelegate, new object[] {
                        app,
                        op}, this.onEndsurveyDelegate, this.onsurveyCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult appSoap.Begingetother(getotherRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Begingetother(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Begingetother(int app, bool free, System.AsyncCallback callback, object asyncState) {
            getotherRequest inValue = new getotherRequest();
            inValue.Body = new getotherRequestBody();
            inValue.Body.app = app;
            inValue.Body.free = free;
            return ((appSoap)(this)).Begingetother(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getotherResponse appSoap.Endgetother(System.IAsyncResult result) {
            return base.Channel.Endgetother(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private ArrayOfString Endgetother(System.IAsyncResult result) {
            getotherResponse retVal = ((appSoap)(this)).Endgetother(result);
            return retVal.Body.getotherResult;
        }
        
        private System.IAsyncResult OnBegingetother(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int app = ((int)(inValues[0]));
            bool free = ((bool)(inValues[1]));
            return this.Begingetother(app, free, callback, asyncState);
        }
        
        private object[] OnEndgetother(System.IAsyncResult result) {
            ArrayOfString retVal = this.Endgetother(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetotherCompleted(object state) {
            if ((this.getotherCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getotherCompleted(this, new getotherCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<getotherCompletedEventArgs> getotherCompleted;
        
        public void getotherAsync(int app, bool free) {
            this.getotherAsync(app, free, null);
        }
        
        public void getotherAsync(int app, bool free, object userState) {
            if ((this.onBegingetotherDelegate == null)) {
                this.onBegingetotherDelegate = new BeginOperationDelegate(this.OnBegingetother);
            }
            if ((this.onEndgetotherDelegate == null)) {
                this.onEndgetotherDelegate = new EndOperationDelegate(this.OnEndgetother);
            }
            if ((this.ongetotherCompletedDelegate == null)) {
                this.ongetotherCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetotherCompleted);
            }
            base.InvokeAsync(this.onBegingetotherDelegate, new object[] {
                        app,
                        free}, this.onEndgetotherDelegate, this.ongetotherCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <summary>
        /// Begins an asynchronous operation to open the client channel.
        /// </summary>
        public void OpenAsync() {
            this.OpenAsync(null);
        }

        /// <summary>
        /// Begins an asynchronous operation to open the client channel.
        /// </summary>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        /// <summary>
        /// Begins an asynchronous operation to close the client channel.
        /// </summary>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <summary>
        /// Begins an asynchronous operation to close the client channel.
        /// </summary>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        // Silverlight read the endpoint from ServiceReferences.ClientConfig by itself; here the
        // binding and address for the contract "ws.appSoap" are read from it the same way. The config
        // holds one endpoint per contract, so an endpoint name given to a constructor means that one.
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            System.Xml.Linq.XElement model = System.Xml.Linq.XElement.Load(System.Windows.Application.GetResourceStream(new System.Uri("ServiceReferences.ClientConfig", System.UriKind.Relative)).Stream).Element("system.serviceModel");
            string name = ((string)(System.Linq.Enumerable.First(model.Element("client").Elements("endpoint"), e => ((string)(e.Attribute("contract")) == "ws.appSoap")).Attribute("bindingConfiguration")));
            System.Xml.Linq.XElement config = System.Linq.Enumerable.First(model.Element("bindings").Element("basicHttpBinding").Elements("binding"), b => ((string)(b.Attribute("name")) == name));
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
            result.MaxBufferSize = ((int)(config.Attribute("maxBufferSize")));
            result.MaxReceivedMessageSize = ((long)(config.Attribute("maxReceivedMessageSize")));
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            return result;
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            System.Xml.Linq.XElement model = System.Xml.Linq.XElement.Load(System.Windows.Application.GetResourceStream(new System.Uri("ServiceReferences.ClientConfig", System.UriKind.Relative)).Stream).Element("system.serviceModel");
            return new System.ServiceModel.EndpointAddress(((string)(System.Linq.Enumerable.First(model.Element("client").Elements("endpoint"), e => ((string)(e.Attribute("contract")) == "ws.appSoap")).Attribute("address"))));
        }
        
        protected override appSoap CreateChannel() {
            return new appSoapClientChannel(this);
        }
        
        private class appSoapClientChannel : ChannelBase<appSoap>, appSoap {
            
            public appSoapClientChannel(System.ServiceModel.ClientBase<appSoap> client) : 
                    base(client) {
            }
            
            // A call begun on the UI thread went on to the channel later, from the thread pool, and the
            // CloseAsync that the app makes right after it could close the channel first. Begun off the
            // UI thread's context, the call reaches the open channel at once and the close waits for it;
            // its completion still comes back on the UI thread.
            private new System.IAsyncResult BeginInvoke(string methodName, object[] args, System.AsyncCallback callback, object state) {
                System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                try {
                    return base.BeginInvoke(methodName, args, callback, state);
                }
                finally {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                }
            }
            
            public System.IAsyncResult Beginaget(agetRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("aget", _args, callback, asyncState);
                return _result;
            }
            
            public agetResponse Endaget(System.IAsyncResult result) {
                object[] _args = new object[0];
                agetResponse _result = ((agetResponse)(this.EndInvoke("aget", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Beginadget(adgetRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("adget", _args, callback, asyncState);
                return _result;
            }
            
            public adgetResponse Endadget(System.IAsyncResult result) {
                object[] _args = new object[0];
                adgetResponse _result = ((adgetResponse)(this.EndInvoke("adget", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Begincilsah(cilsahRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("cilsah", _args, callback, asyncState);
                return _result;
            }
            
            public cilsahResponse Endcilsah(System.IAsyncResult result) {
                object[] _args = new object[0];
                cilsahResponse _result = ((cilsahResponse)(this.EndInvoke("cilsah", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Begincilger(cilgerRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("cilger", _args, callback, asyncState);
                return _result;
            }
            
            public cilgerResponse Endcilger(System.IAsyncResult result) {
                object[] _args = new object[0];
                cilgerResponse _result = ((cilgerResponse)(this.EndInvoke("cilger", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Beginsurvey(surveyRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("survey", _args, callback, asyncState);
                return _result;
            }
            
            public surveyResponse Endsurvey(System.IAsyncResult result) {
                object[] _args = new object[0];
                surveyResponse _result = ((surveyResponse)(this.EndInvoke("survey", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Begingetother(getotherRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = this.BeginInvoke("getother", _args, callback, asyncState);
                return _result;
            }
            
            public getotherResponse Endgetother(System.IAsyncResult result) {
                object[] _args = new object[0];
                getotherResponse _result = ((getotherResponse)(this.EndInvoke("getother", _args, result)));
                return _result;
            }
        }
    }
}
