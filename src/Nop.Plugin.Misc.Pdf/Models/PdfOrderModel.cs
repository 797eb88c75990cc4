/*
 * Holds one integer order identifier in a plain, settable model class.
 */
namespace Nop.Plugin.Misc.Pdf.Models
{
    public class PdfOrderModel
    {
        public int OrderId { get; set; }
    }
}
