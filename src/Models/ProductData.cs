/*
 * Plain data for one subscription plan: title, monthly and total prices in two currencies, device
 * count, one link per payment method, and a price detail text, all held as strings.
 */
namespace Renmenia.Models
{
    public class ProductData
    {
        public string Title { set; get; }
        public string MonthPriceUS { set; get; }
        public string MonthPriceCN { set; get; }
        public string Devices { set; get; }
        public string TotalPriceUS { set; get; }
        public string TotalPriceCN { set; get; }
        public string URLCard { set; get; }
        public string URLPaypal { set; get; }
        public string URLAlipay { set; get; }
        public string URLBitpay { set; get; }
        public string URLKakaopay { set; get; }
        public string URLDanapay { set; get; }
        public string PriceDetail { set; get; }
    }
}
