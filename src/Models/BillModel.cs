/*
 * A plain bill record holding a date, a type, a number, a customer name and an amount, with
 * strings defaulting to empty.
 */
namespace PmsAdvanceReport.Models
{
    public class BillModel
    {
        public DateTime BillDate { get; set; }

        public string BillType { get; set; } = "";

        public string BillNo { get; set; } = "";

        public string CustomerName { get; set; } = "";

        public decimal Amount { get; set; }
    }
}
