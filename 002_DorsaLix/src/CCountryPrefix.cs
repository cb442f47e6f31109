/*
 * A plain triple of name, dial code and code, with no storage attributes.
 */
namespace DorsaLix
{
    public class CCountryPrefix
    {
        public string name { get; set; }
        public string dial_code { get; set; }
        public string code { get; set; }
    }
}
