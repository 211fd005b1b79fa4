namespace torroFen.mbbu {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class mbbuSoapClient : System.ServiceModel.ClientBase<mbbu.mbbuSoap>, mbbu.mbbuSoap {
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBeginsendMailDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndsendMailDelegate;
        
        private System.Threading.SendOrPostCallback onsendMailCompletedDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBeginexportDataDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndexportDataDelegate;
        
        private System.Threading.SendOrPostCallback onexportDataCompletedDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBegingetrestoreDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndgetrestoreDelegate;
        
        private System.Threading.SendOrPostCallback ongetrestoreCompletedDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBegingetPriceDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndgetPriceDelegate;
        
        private System.Threading.SendOrPostCallback ongetPriceCompletedDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public mbbuSoapClient() : 
                base(mbbuSoapClient.GetDefaultBinding(), mbbuSoapClient.GetDefaultEndpointAddress()) {
            // The app calls CloseAsync right after a call, as on Silverlight, where the close waited
            // for the pending call. This WCF waits only for calls made on an open channel, so the
            // client is opened here (an http channel opens without going on the wire).
            this.Open();
        }
        
        public mbbuSoapClient(string endpointConfigurationName) : 
                base(mbbuSoapClient.GetDefaultBinding(), mbbuSoapClient.GetDefaultEndpointAddress()) {
        }
        
        public mbbuSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(mbbuSoapClient.GetDefaultBinding(), new System.ServiceModel.EndpointAddress(remoteAddress)) {
        }
        
        public mbbuSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(mbbuSoapClient.GetDefaultBinding(), remoteAddress) {
        }
        
        public mbbuSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
        
        public event System.EventHandler<sendMailCompletedEventArgs> sendMailCompleted;
        
        public event System.EventHandler<exportDataCompletedEventArgs> exportDataCompleted;
        
        public event System.EventHandler<getrestoreCompletedEventArgs> getrestoreCompleted;
        
        public event System.EventHandler<getPriceCompletedEventArgs> getPriceCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult mbbu.mbbuSoap.BeginsendMail(mbbu.sendMailRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginsendMail(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginsendMail(string to, string subj, string msg, byte[] data, string filename, string date, System.AsyncCallback callback, object asyncState) {
            mbbu.sendMailRequest inValue = new mbbu.sendMailRequest();
            inValue.Body = new mbbu.sendMailRequestBody();
            inValue.Body.to = to;
            inValue.Body.subj = subj;
            inValue.Body.msg = msg;
            inValue.Body.data = data;
            inValue.Body.filename = filename;
            inValue.Body.date = date;
            return ((mbbu.mbbuSoap)(this)).BeginsendMail(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mbbu.sendMailResponse mbbu.mbbuSoap.EndsendMail(System.IAsyncResult result) {
            return base.Channel.EndsendMail(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool EndsendMail(System.IAsyncResult result) {
            mbbu.sendMailResponse retVal = ((mbbu.mbbuSoap)(this)).EndsendMail(result);
            return retVal.Body.sendMailResult;
        }
        
        private System.IAsyncResult OnBeginsendMail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string to = ((string)(inValues[0]));
            string subj = ((string)(inValues[1]));
            string msg = ((string)(inValues[2]));
            byte[] data = ((byte[])(inValues[3]));
            string filename = ((string)(inValues[4]));
            string date = ((string)(inValues[5]));
            return this.BeginsendMail(to, subj, msg, data, filename, date, callback, asyncState);
        }
        
        private object[] OnEndsendMail(System.IAsyncResult result) {
            bool retVal = this.EndsendMail(result);
            return new object[] {
                    retVal};
        }
        
        private void OnsendMailCompleted(object state) {
            if ((this.sendMailCompleted != null)) {
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.sendMailCompleted(this, new sendMailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void sendMailAsync(string to, string subj, string msg, byte[] data, string filename, string date) {
            this.sendMailAsync(to, subj, msg, data, filename, date, null);
        }
        
        public void sendMailAsync(string to, string subj, string msg, byte[] data, string filename, string date, object userState) {
            if ((this.onBeginsendMailDelegate == null)) {
                this.onBeginsendMailDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBeginsendMail);
            }
            if ((this.onEndsendMailDelegate == null)) {
                this.onEndsendMailDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndsendMail);
            }
            if ((this.onsendMailCompletedDelegate == null)) {
                this.onsendMailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnsendMailCompleted);
            }
            base.InvokeAsync(this.onBeginsendMailDelegate, new object[] {
                        to,
                        subj,
                        msg,
                        data,
                        filename,
                        date}, this.onEndsendMailDelegate, this.onsendMailCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult mbbu.mbbuSoap.BeginexportData(mbbu.exportDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginexportData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginexportData(string to, string subj, byte[] data, string filename, string date, System.AsyncCallback callback, object asyncState) {
            mbbu.exportDataRequest inValue = new mbbu.exportDataRequest();
            inValue.Body = new mbbu.exportDataRequestBody();
            inValue.Body.to = to;
            inValue.Body.subj = subj;
            inValue.Body.data = data;
            inValue.Body.filename = filename;
            inValue.Body.date = date;
            return ((mbbu.mbbuSoap)(this)).BeginexportData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mbbu.exportDataResponse mbbu.mbbuSoap.EndexportData(System.IAsyncResult result) {
            return base.Channel.EndexportData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool EndexportData(System.IAsyncResult result) {
            mbbu.exportDataResponse retVal = ((mbbu.mbbuSoap)(this)).EndexportData(result);
            return retVal.Body.exportDataResult;
        }
        
        private System.IAsyncResult OnBeginexportData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string to = ((string)(inValues[0]));
            string subj = ((string)(inValues[1]));
            byte[] data = ((byte[])(inValues[2]));
            string filename = ((string)(inValues[3]));
            string date = ((string)(inValues[4]));
            return this.BeginexportData(to, subj, data, filename, date, callback, asyncState);
        }
        
        private object[] OnEndexportData(System.IAsyncResult result) {
            bool retVal = this.EndexportData(result);
            return new object[] {
                    retVal};
        }
        
        private void OnexportDataCompleted(object state) {
            if ((this.exportDataCompleted != null)) {
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.exportDataCompleted(this, new exportDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void exportDataAsync(string to, string subj, byte[] data, string filename, string date) {
            this.exportDataAsync(to, subj, data, filename, date, null);
        }
        
        public void exportDataAsync(string to, string subj, byte[] data, string filename, string date, object userState) {
            if ((this.onBeginexportDataDelegate == null)) {
                this.onBeginexportDataDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBeginexportData);
            }
            if ((this.onEndexportDataDelegate == null)) {
                this.onEndexportDataDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndexportData);
            }
            if ((this.onexportDataCompletedDelegate == null)) {
                this.onexportDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnexportDataCompleted);
            }
            base.InvokeAsync(this.onBeginexportDataDelegate, new object[] {
                        to,
                        subj,
                        data,
                        filename,
                        date}, this.onEndexportDataDelegate, this.onexportDataCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult mbbu.mbbuSoap.Begingetrestore(mbbu.getrestoreRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Begingetrestore(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult Begingetrestore(string token, System.AsyncCallback callback, object asyncState) {
            mbbu.getrestoreRequest inValue = new mbbu.getrestoreRequest();
            inValue.Body = new mbbu.getrestoreRequestBody();
            inValue.Body.token = token;
            return ((mbbu.mbbuSoap)(this)).Begingetrestore(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mbbu.getrestoreResponse mbbu.mbbuSoap.Endgetrestore(System.IAsyncResult result) {
            return base.Channel.Endgetrestore(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] Endgetrestore(System.IAsyncResult result) {
            mbbu.getrestoreResponse retVal = ((mbbu.mbbuSoap)(this)).Endgetrestore(result);
            return retVal.Body.getrestoreResult;
        }
        
        private System.IAsyncResult OnBegingetrestore(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string token = ((string)(inValues[0]));
            return this.Begingetrestore(token, callback, asyncState);
        }
        
        private object[] OnEndgetrestore(System.IAsyncResult result) {
            byte[] retVal = this.Endgetrestore(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetrestoreCompleted(object state) {
            if ((this.getrestoreCompleted != null)) {
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getrestoreCompleted(this, new getrestoreCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getrestoreAsync(string token) {
            this.getrestoreAsync(token, null);
        }
        
        public void getrestoreAsync(string token, object userState) {
            if ((this.onBegingetrestoreDelegate == null)) {
                this.onBegingetrestoreDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBegingetrestore);
            }
            if ((this.onEndgetrestoreDelegate == null)) {
                this.onEndgetrestoreDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndgetrestore);
            }
            if ((this.ongetrestoreCompletedDelegate == null)) {
                this.ongetrestoreCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetrestoreCompleted);
            }
            base.InvokeAsync(this.onBegingetrestoreDelegate, new object[] {
                        token}, this.onEndgetrestoreDelegate, this.ongetrestoreCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult mbbu.mbbuSoap.BegingetPrice(mbbu.getPriceRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetPrice(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetPrice(bool PP, System.AsyncCallback callback, object asyncState) {
            mbbu.getPriceRequest inValue = new mbbu.getPriceRequest();
            inValue.Body = new mbbu.getPriceRequestBody();
            inValue.Body.PP = PP;
            return ((mbbu.mbbuSoap)(this)).BegingetPrice(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mbbu.getPriceResponse mbbu.mbbuSoap.EndgetPrice(System.IAsyncResult result) {
            return base.Channel.EndgetPrice(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetPrice(System.IAsyncResult result, out bool PP) {
            mbbu.getPriceResponse retVal = ((mbbu.mbbuSoap)(this)).EndgetPrice(result);
            PP = retVal.Body.PP;
            return retVal.Body.getPriceResult;
        }
        
        private System.IAsyncResult OnBegingetPrice(object[] inValues, System.AsyncCallback callback, object asyncState) {
            bool PP = ((bool)(inValues[0]));
            return this.BegingetPrice(PP, callback, asyncState);
        }
        
        private object[] OnEndgetPrice(System.IAsyncResult result) {
            bool PP = this.GetDefaultValueForInitialization<bool>();
            string retVal = this.EndgetPrice(result, out PP);
            return new object[] {
                    PP,
                    retVal};
        }
        
        private void OngetPriceCompleted(object state) {
            if ((this.getPriceCompleted != null)) {
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getPriceCompleted(this, new getPriceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getPriceAsync(bool PP) {
            this.getPriceAsync(PP, null);
        }
        
        public void getPriceAsync(bool PP, object userState) {
            if ((this.onBegingetPriceDelegate == null)) {
                this.onBegingetPriceDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBegingetPrice);
            }
            if ((this.onEndgetPriceDelegate == null)) {
                this.onEndgetPriceDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndgetPrice);
            }
            if ((this.ongetPriceCompletedDelegate == null)) {
                this.ongetPriceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetPriceCompleted);
            }
            base.InvokeAsync(this.onBegingetPriceDelegate, new object[] {
                        PP}, this.onEndgetPriceDelegate, this.ongetPriceCompletedDelegate, userState);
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
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndOpen);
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
                System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<mbbu.mbbuSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<mbbu.mbbuSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        // Silverlight read the endpoint from ServiceReferences.ClientConfig by itself; here the
        // binding and address for the contract "mbbu.mbbuSoap" are read from it the same way. The config
        // holds one endpoint per contract, so an endpoint name given to a constructor means that one.
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            System.Xml.Linq.XElement model = System.Xml.Linq.XElement.Load(System.Windows.Application.GetResourceStream(new System.Uri("ServiceReferences.ClientConfig", System.UriKind.Relative)).Stream).Element("system.serviceModel");
            string name = ((string)(System.Linq.Enumerable.First(model.Element("client").Elements("endpoint"), e => ((string)(e.Attribute("contract")) == "mbbu.mbbuSoap")).Attribute("bindingConfiguration")));
            System.Xml.Linq.XElement config = System.Linq.Enumerable.First(model.Element("bindings").Element("basicHttpBinding").Elements("binding"), b => ((string)(b.Attribute("name")) == name));
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
            result.MaxBufferSize = ((int)(config.Attribute("maxBufferSize")));
            result.MaxReceivedMessageSize = ((long)(config.Attribute("maxReceivedMessageSize")));
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            return result;
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            System.Xml.Linq.XElement model = System.Xml.Linq.XElement.Load(System.Windows.Application.GetResourceStream(new System.Uri("ServiceReferences.ClientConfig", System.UriKind.Relative)).Stream).Element("system.serviceModel");
            return new System.ServiceModel.EndpointAddress(((string)(System.Linq.Enumerable.First(model.Element("client").Elements("endpoint"), e => ((string)(e.Attribute("contract")) == "mbbu.mbbuSoap")).Attribute("address"))));
        }
        
        protected override mbbu.mbbuSoap CreateChannel() {
            return new mbbuSoapClientChannel(this);
        }
        
        private class mbbuSoapClientChannel : System.ServiceModel.ClientBase<mbbu.mbbuSoap>.ChannelBase<mbbu.mbbuSoap>, mbbu.mbbuSoap {
            
            public mbbuSoapClientChannel(System.ServiceModel.ClientBase<mbbu.mbbuSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginsendMail(mbbu.sendMailRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("sendMail", _args, callback, asyncState);
                return _result;
            }
            
            public mbbu.sendMailResponse EndsendMail(System.IAsyncResult result) {
                object[] _args = new object[0];
                mbbu.sendMailResponse _result = ((mbbu.sendMailResponse)(base.EndInvoke("sendMail", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginexportData(mbbu.exportDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("exportData", _args, callback, asyncState);
                return _result;
            }
            
            public mbbu.exportDataResponse EndexportData(System.IAsyncResult result) {
                object[] _args = new object[0];
                mbbu.exportDataResponse _result = ((mbbu.exportDataResponse)(base.EndInvoke("exportData", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult Begingetrestore(mbbu.getrestoreRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getrestore", _args, callback, asyncState);
                return _result;
            }
            
            public mbbu.getrestoreResponse Endgetrestore(System.IAsyncResult result) {
                object[] _args = new object[0];
                mbbu.getrestoreResponse _result = ((mbbu.getrestoreResponse)(base.EndInvoke("getrestore", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetPrice(mbbu.getPriceRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getPrice", _args, callback, asyncState);
                return _result;
            }
            
            public mbbu.getPriceResponse EndgetPrice(System.IAsyncResult result) {
                object[] _args = new object[0];
                mbbu.getPriceResponse _result = ((mbbu.getPriceResponse)(base.EndInvoke("getPrice", _args, result)));
                return _result;
            }
        }
    }
}
