/*
 * Adds empty open and close hooks. The outlet's on and off call them.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public virtual void setOpen() { }

        public virtual void setClose() { }
    }
}
