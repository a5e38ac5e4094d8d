using System;
using System.Collections.Generic;
using ECUConfiguratorLib;
using CarExchangeStorageLib;

namespace ML2Mini
{
  public class ECUHelper
  {
    //Callback events
    public event EventHandler<ProgressEventArgs> OnChangeProgress = null;
    public event EventHandler<ErrorEventArgs> OnError = null;

    //Field definition
    private ECUType _ecuType;
    private CarAPIUtilities.CarAPIUtilities _api;

    //Public property
    public ECUType ecuType
    {
      get { return _ecuType; }
      private set { _ecuType = value; }
    }
    
    public CarAPIUtilities.CarAPIUtilities api
    {
      get { return _api; }
      private set { _api = value; }
    }

    public virtual ECUFunctions[] ecuFunctions
    {
      get { return new ECUFunctions[] { }; }
    }

    public ECUFunctions[] GetECUFunctions()
    {
      return ecuFunctions;
    }

    //Methodes
    public ECUHelper()
      : this(ECUType.Undefined)
    {
    }

    public ECUHelper(ECUType ecuType)
    {
      //assign ECU type
      _ecuType = ecuType;
    }

    /// <summary>
    /// GetProtocolData returns the protocol for each specific ECU
    /// </summary>
    /// <returns>The ECU protocol (string)</returns>
    public virtual string GetProtocolData()
    {
      this.FireOnError(new ErrorEventArgs(ErrorEventArgs.ErrorType.GeneralError, ""));
      return "";
    }

    /// <summary>
    /// LoadProtocol loads a previously specified protocol
    /// using the specified protocol manager
    /// </summary>
    /// <param name="api">A valod CarAPIUtilities.CarAPIUtilities object</param>
    /// <returns>true on success, false on failure</returns>
    public virtual bool LoadProtocol(CarAPIUtilities.CarAPIUtilities api)
    {
      //Obtain DOMDocument implementation
      var dom = new MSXML2.DOMDocumentClass();

      //Check if supported document is retrieved and loaded
      if (!dom.loadXML(this.GetProtocolData()))
        return false;

      //Create and load protocol object passing in the previously loaded DOMDocument with protocol data
      var protocol = new ECUConfiguratorLib.CoProtocolClass();

      if (!protocol.load((ECUConfiguratorLib.IXMLDOMNode)dom.firstChild, null, null))
        return false;

      //Load protocol in firmware reader
      api.protocolManager.LoadProtocol(protocol);

      //Store api for later use from this object
      this.api = api;

      //Perform logging from the caller class. A UI element may have to be notified.
      return OnProtocolLoaded();
    }

    /// <summary>
    /// On ProtocolLoaded is called from LoadProtocol
    /// </summary>
    /// <returns>True on success, false on failure</returns>
    public virtual bool OnProtocolLoaded()
    {
      return true;
    }

    /// <summary>
    /// On DoECUConnected is called from callback function for DEvents::OnDeviceInit
    /// </summary>
    /// <returns>True on success, false on failure</returns>
    public virtual bool OnECUConnected(out string outputMessage)
    {
      outputMessage = null;
      return true;
    }

    /// <summary>
    /// GenerateReadSequence generates a read sequence for the specified ECU type.
    /// It is up to the caller to pass the correct ECUHelper instance.
    /// </summary>
    /// <param name="rdSeq">Reference to an array of IExchangeStorage to receive the result of the
    /// operation.
    /// </param>
    /// <param name="parameters">Command specific parametres (eg. starting and ending address for read)
    /// </param>
    /// <returns>true on success, false on failure</returns>
    public virtual bool GenerateReadSequence(ref List<IExchangeStorage> rdSeq, object parameters)
    {
      FireOnError(new ErrorEventArgs(ErrorEventArgs.ErrorType.GeneralError, ""));
      return false;
    }

    /// <summary>
    /// GenerateWriteSequence generates a write sequence for the specified ECU type.
    /// It is up to the caller to pass the correct ECUHelper instance.
    /// </summary>
    /// <param name="wrSeq">Reference to an array of IExchangeStorage to receive the result of the
    /// operation.
    /// </param>
    /// <param name="firmwareData">Binary firmware data</param>
    /// <param name="parameters">Command specific parametres (eg. starting and ending address for read)
    /// </param>
    /// <returns>true on success, false on failure</returns>
    public virtual bool GenerateWriteSequence(ref List<IExchangeStorage> wrSeq, byte[] firmwareData,
      object parameters)
    {
      FireOnError(new ErrorEventArgs(ErrorEventArgs.ErrorType.GeneralError, ""));
      return false;
    }

    #region "Event generators"
    protected virtual void FireOnChangeProgress(ProgressEventArgs e)
    {
      if (OnChangeProgress != null)
      {
        EventHandler<ProgressEventArgs> handler = OnChangeProgress;

        handler(this, e);
      }
    }

    protected internal virtual void FireOnError(ErrorEventArgs e)
    {
      if (OnError != null)
      {
        EventHandler<ErrorEventArgs> handler = OnError;

        handler(this, e);
      }
    }
    #endregion

    #region "Methods"
    protected byte GetByte(uint data, byte index)
    {
      if (3 < index)
        throw new Exception("Invalid argument");
      return (byte)(data >> (index * 8));
    }

    protected byte GetByte(ushort data, byte index)
    {
      if (1 < index)
        throw new Exception("Invalid argument");
      return (byte)(data >> (index * 8));
    }
    #endregion

    public enum ECUFunctions
    {
      Read = 0,
      Write = 1
    }

    public enum ECUType
    {
      Undefined = 0,
      ME17_9_7_VAZ = 1,
      ME17_9_7_UAZ_M_E3,
      ME17_9_7_UAZ_ME_E3,
      ME17_9_7_UAZ_M_ME_E4,
      M7_9_8,
      M7_9_7,
      EMS3132,
      ME17_9_71,
      M74_orCAN,
      GROUP_M_opE_17_9_7_op1,
      GROUP_M74_op5_opCAN,
      M74_5,
      M74_5_CAN,
      M74_5_Repair,
      GROUP_M75,
      M75,
      M75_Repair,
      GROUP_Mikas12,
      Mikas12,
      Mikas12_Repair,
      GROUP_M86,
      M86_NoProtect,
      M86_Protect,
      M86_Protect_Repair,
      GROUP_Delphi,
      Delphi_MR140,
      Delphi_HV240,
      Delphi_MR140_Repair,
      Delphi_HV240_Repair,
      Delphi_MT05_opdot2,
      Delphi_MT05_opdot2_New
    }
  }
}
