/*
 * Whether an invoice is issued, with No at 0 and Yes at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShiFouKaiPiao")]
    public enum InvoiceEnum
    {
        //是否开票（0:不开,1:开票）

        [EnumDescription("BuKai")]
        No,

        [EnumDescription("KaiPiao")]
        Yes
    }
}
