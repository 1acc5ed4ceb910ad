/*
 * Duplex service contract. A client calls Register so the server keeps its callback channel, then
 * receives ShutDown, UpdateStatus and SettingsChanged pushes. Settings are read and written with
 * GetSettings and SetSettings.
 */
using System.ServiceModel;
using Rennodex.Wcf;

namespace PowerMonitor.Interfaces
{
	[ServiceContract(CallbackContract = typeof(IPowerServiceClient))]
	public interface IPowerService
	{
        /// <summary>
        ///     Регистрация клиента для переодечи событий
        /// </summary>
		[OperationContract]
		void Register();
        
		[OperationContract]
		PowerSettings GetSettings();

		[OperationContract]
		void SetSettings(PowerSettings powerSettings);
	}

	public interface IPowerServiceClient
	{
		[OperationContract] 
		void ShutDown();

		[OperationContract] 
		void UpdateStatus(PowerItem powerItem);

		[OperationContract]
		void SettingsChanged();
	}
}
