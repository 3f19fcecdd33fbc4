namespace GalveTro.Core.Models
{
    /// <summary>
    /// What a scan was taken to be, by the page it was made on and its payload.
    /// </summary>
    public enum ScanType
    {
        General,
        Token,
        Fulfilment,
        StaffMember,
        PickingSlip,
        Pick,
        GoodsReceiving,
        Receive,
        Invoice,
        Pack,
        TotePick,
        ToteReceive
    }
}
