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
}
