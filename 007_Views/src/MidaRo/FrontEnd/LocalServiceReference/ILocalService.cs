namespace MidaRo.FrontEnd.LocalServiceReference {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LocalServiceReference.ILocalService")]
    public interface ILocalService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalService/Activate", ReplyAction="http://tempuri.org/ILocalService/ActivateResponse")]
        void Activate();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalService/HandleCommandLine", ReplyAction="http://tempuri.org/ILocalService/HandleCommandLineResponse")]
        void HandleCommandLine(string[] arguments);
    }
}
