/*
 * Declares the delegate types behind BaxiCtrl's .NET events, hidden from COM, and the IBaxiEvents
 * dispatch interface through which COM clients receive the same notifications. Each delegate's
 * parameters match, in order, the IBaxiEvents method for the same event.
 */
using System;
using System.Runtime.InteropServices;

namespace FENSAREX.BAXI
{
    
	#region Event Handlers
	
    [ComVisible(false)]
	public delegate void BaxiEventHandler();
	
	[ComVisible(false)]
	public delegate void DisplayTextEventHandler(string displayText);
	
	[ComVisible(false)]
	public delegate void PrintTextEventHandler(string printText);
	
	[ComVisible(false)]
	public delegate void LocalModeEventHandler(
		int result,
		int accumulatorUpdate,
		int issuerId,
		int verificationMethod,
		int totalAmount,
		string cardData,
		string timestamp,
		string sessionNumber,
		string sequenceNumber,
		string stanAuth,
        string localModeResultData);
	
	
	[ComVisible(false)]
	public delegate void TLDReceivedHandler(
		string type,
		byte[] buf);
	
	
	[ComVisible(false)]	
	public delegate void StdRspReceivedHandler(
		string respContent);
	
	
	// Terminalready
    [ComVisible(false)]
	public delegate void TerminalReadyEventHandler();
	
	[ComVisible(false)]
	public delegate void BaxiErrorEventHandler(
		int errorCode,
		string errorString);

    #endregion
	
		
	/// <summary>
	/// BaxiCtrl names this interface in ComSourceInterfaces, so each method name must match one of
	/// its events, and COM sinks bind to the DispId values 1 to 7. Renaming a method or changing an
	/// id breaks that link for existing clients.
	/// </summary>
	[Guid("CBF502A4-0B56-4B84-A5D5-4D85E6C84BD2")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IBaxiEvents
    {    
        [DispId(1)]
        void OnDisplayText(string text);
        
        [DispId(2)]
        void OnPrintText(string text);
             
        [DispId(3)]
        void OnError(
            int errorCode,
            string errorString);
            
        [DispId(4)]
        void OnLocalMode(
            int result,
            int accumulatorUpdate,
            int issuerId,
            int verificationMethod,
            int totalAmount,
            string cardData,
            string timestamp,
            string sessionNumber,
            string sequenceNumber,
            string stanAuth,
            string localModeResultData);
            
        [DispId(5)]
        void OnStdRsp(
            string respContent);
     
        [DispId(6)]
        void OnTLDReceived(
            string type,
            byte[] buf);
        
        [DispId(7)]
        void OnTerminalReady();
       
    }
}
