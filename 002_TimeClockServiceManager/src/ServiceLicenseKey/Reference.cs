namespace TimeClockServiceManager.ServiceLicenseKey
{
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcknowledgeType", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    public enum AcknowledgeType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failure = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TokenFailure = 2,
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RequestBase", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.TokenRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.KeyRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.EditionRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.AppVersionRequest))]
    public partial class RequestBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AccessTokenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ActionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientTagField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RequestIdField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AccessToken {
            get {
                return this.AccessTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.AccessTokenField, value) != true)) {
                    this.AccessTokenField = value;
                    this.RaisePropertyChanged("AccessToken");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Action {
            get {
                return this.ActionField;
            }
            set {
                if ((object.ReferenceEquals(this.ActionField, value) != true)) {
                    this.ActionField = value;
                    this.RaisePropertyChanged("Action");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientTag {
            get {
                return this.ClientTagField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientTagField, value) != true)) {
                    this.ClientTagField = value;
                    this.RaisePropertyChanged("ClientTag");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RequestId {
            get {
                return this.RequestIdField;
            }
            set {
                if ((object.ReferenceEquals(this.RequestIdField, value) != true)) {
                    this.RequestIdField = value;
                    this.RaisePropertyChanged("RequestId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseBase", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.TokenResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.KeyResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.EditionResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeClockServiceManager.ServiceLicenseKey.AppVersionResponse))]
    public partial class ResponseBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TimeClockServiceManager.ServiceLicenseKey.AcknowledgeType AcknowledgeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CorrelationIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TimeClockServiceManager.ServiceLicenseKey.AcknowledgeType Acknowledge {
            get {
                return this.AcknowledgeField;
            }
            set {
                if ((this.AcknowledgeField.Equals(value) != true)) {
                    this.AcknowledgeField = value;
                    this.RaisePropertyChanged("Acknowledge");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CorrelationId {
            get {
                return this.CorrelationIdField;
            }
            set {
                if ((object.ReferenceEquals(this.CorrelationIdField, value) != true)) {
                    this.CorrelationIdField = value;
                    this.RaisePropertyChanged("CorrelationId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenRequest", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class TokenRequest : TimeClockServiceManager.ServiceLicenseKey.RequestBase {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenResponse", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class TokenResponse : TimeClockServiceManager.ServiceLicenseKey.ResponseBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AccessTokenField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AccessToken {
            get {
                return this.AccessTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.AccessTokenField, value) != true)) {
                    this.AccessTokenField = value;
                    this.RaisePropertyChanged("AccessToken");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KeyRequest", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class KeyRequest : TimeClockServiceManager.ServiceLicenseKey.RequestBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TimeClockServiceManager.ServiceLicenseKey.LicenseKeyCriteria CriteriaField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TimeClockServiceManager.ServiceLicenseKey.LicenseKeyCriteria Criteria {
            get {
                return this.CriteriaField;
            }
            set {
                if ((object.ReferenceEquals(this.CriteriaField, value) != true)) {
                    this.CriteriaField = value;
                    this.RaisePropertyChanged("Criteria");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KeyResponse", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class KeyResponse : TimeClockServiceManager.ServiceLicenseKey.ResponseBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ActivationCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActivationCode {
            get {
                return this.ActivationCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ActivationCodeField, value) != true)) {
                    this.ActivationCodeField = value;
                    this.RaisePropertyChanged("ActivationCode");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseKeyCriteria", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class LicenseKeyCriteria : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EncodedApplicationIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HardwareIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EncodedApplicationId {
            get {
                return this.EncodedApplicationIdField;
            }
            set {
                if ((object.ReferenceEquals(this.EncodedApplicationIdField, value) != true)) {
                    this.EncodedApplicationIdField = value;
                    this.RaisePropertyChanged("EncodedApplicationId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HardwareId {
            get {
                return this.HardwareIdField;
            }
            set {
                if ((object.ReferenceEquals(this.HardwareIdField, value) != true)) {
                    this.HardwareIdField = value;
                    this.RaisePropertyChanged("HardwareId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyField, value) != true)) {
                    this.KeyField = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EditionRequest", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class EditionRequest : TimeClockServiceManager.ServiceLicenseKey.RequestBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyField, value) != true)) {
                    this.KeyField = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EditionResponse", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class EditionResponse : TimeClockServiceManager.ServiceLicenseKey.ResponseBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EditionField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Edition {
            get {
                return this.EditionField;
            }
            set {
                if ((object.ReferenceEquals(this.EditionField, value) != true)) {
                    this.EditionField = value;
                    this.RaisePropertyChanged("Edition");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AppVersionRequest", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class AppVersionRequest : TimeClockServiceManager.ServiceLicenseKey.RequestBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AppCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AppCode {
            get {
                return this.AppCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.AppCodeField, value) != true)) {
                    this.AppCodeField = value;
                    this.RaisePropertyChanged("AppCode");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AppVersionResponse", Namespace="http://schemas.datacontract.org/2004/07/SeltaLin.Assistants")]
    [System.SerializableAttribute()]
    public partial class AppVersionResponse : TimeClockServiceManager.ServiceLicenseKey.ResponseBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceLicenseKey.IServiceLicenseKey", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IServiceLicenseKey
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetToken", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetTokenResponse")]
        TimeClockServiceManager.ServiceLicenseKey.TokenResponse GetToken(TimeClockServiceManager.ServiceLicenseKey.TokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetToken", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetTokenResponse")]
        System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.TokenResponse> GetTokenAsync(TimeClockServiceManager.ServiceLicenseKey.TokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetLicenseKeyResponse")]
        TimeClockServiceManager.ServiceLicenseKey.KeyResponse GetLicenseKey(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetLicenseKeyResponse")]
        System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.KeyResponse> GetLicenseKeyAsync(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/SetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/SetLicenseKeyResponse")]
        TimeClockServiceManager.ServiceLicenseKey.KeyResponse SetLicenseKey(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/SetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/SetLicenseKeyResponse")]
        System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.KeyResponse> SetLicenseKeyAsync(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetEdition", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetEditionResponse")]
        TimeClockServiceManager.ServiceLicenseKey.EditionResponse GetEdition(TimeClockServiceManager.ServiceLicenseKey.EditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetEdition", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetEditionResponse")]
        System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.EditionResponse> GetEditionAsync(TimeClockServiceManager.ServiceLicenseKey.EditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetAppVersion", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetAppVersionResponse")]
        TimeClockServiceManager.ServiceLicenseKey.AppVersionResponse GetAppVersion(TimeClockServiceManager.ServiceLicenseKey.AppVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetAppVersion", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetAppVersionResponse")]
        System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.AppVersionResponse> GetAppVersionAsync(TimeClockServiceManager.ServiceLicenseKey.AppVersionRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceLicenseKeyChannel : TimeClockServiceManager.ServiceLicenseKey.IServiceLicenseKey, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceLicenseKeyClient : System.ServiceModel.ClientBase<TimeClockServiceManager.ServiceLicenseKey.IServiceLicenseKey>, TimeClockServiceManager.ServiceLicenseKey.IServiceLicenseKey {
        
        public ServiceLicenseKeyClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TimeClockServiceManager.ServiceLicenseKey.TokenResponse GetToken(TimeClockServiceManager.ServiceLicenseKey.TokenRequest request) {
            return base.Channel.GetToken(request);
        }
        
        public System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.TokenResponse> GetTokenAsync(TimeClockServiceManager.ServiceLicenseKey.TokenRequest request) {
            return base.Channel.GetTokenAsync(request);
        }
        
        public TimeClockServiceManager.ServiceLicenseKey.KeyResponse GetLicenseKey(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.GetLicenseKey(request);
        }
        
        public System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.KeyResponse> GetLicenseKeyAsync(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.GetLicenseKeyAsync(request);
        }
        
        public TimeClockServiceManager.ServiceLicenseKey.KeyResponse SetLicenseKey(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.SetLicenseKey(request);
        }
        
        public System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.KeyResponse> SetLicenseKeyAsync(TimeClockServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.SetLicenseKeyAsync(request);
        }
        
        public TimeClockServiceManager.ServiceLicenseKey.EditionResponse GetEdition(TimeClockServiceManager.ServiceLicenseKey.EditionRequest request) {
            return base.Channel.GetEdition(request);
        }
        
        public System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.EditionResponse> GetEditionAsync(TimeClockServiceManager.ServiceLicenseKey.EditionRequest request) {
            return base.Channel.GetEditionAsync(request);
        }
        
        public TimeClockServiceManager.ServiceLicenseKey.AppVersionResponse GetAppVersion(TimeClockServiceManager.ServiceLicenseKey.AppVersionRequest request) {
            return base.Channel.GetAppVersion(request);
        }
        
        public System.Threading.Tasks.Task<TimeClockServiceManager.ServiceLicenseKey.AppVersionResponse> GetAppVersionAsync(TimeClockServiceManager.ServiceLicenseKey.AppVersionRequest request) {
            return base.Channel.GetAppVersionAsync(request);
        }
    }
}
