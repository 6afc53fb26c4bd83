/// <summary>
/// Declares three enumerations: result codes for an upgrade run, most naming the stage that failed;
/// names for the upgrade stages; and the kind of connection to the device.
/// </summary>
public enum UpgradeResult
{
    /// <summary>
    /// Success is the first member, so its underlying value is zero and it is the default value of
    /// an UpgradeResult.
    /// </summary>
    Success,
    FailedLoadFirmAtStart,
    FailedReadVerAtStart,
    NotSupportedTerminal,
    FailedLoadTransparentFirm,
    COMNotFound,
    COMConnectionFailed,
    UnknownGNSSFirm,
    CanNotReadGNSSVer,
    ComDisconnectFail,
    GNSSUpgradeFailed,
    CanNotReadGNSSVerAfterUpgrade,
    DifferentGNSSVerAfterUpgrade,
    DfuDeviceNotFound,
    FailedLoadFinalFirm,
    FailedCheckFinalVer,
    FailedWriteDefaultConfig
}

public enum UpgradeSteps
{
    ReadHWandSW,
    LoadTransparentFirmware,
    SerialConnection,
    AllystarUpgrade,
    LoadFinalFirmware
}

public enum ConnectionType
{
    Disconnected,
    DFUConnection,
    Fort112
}
