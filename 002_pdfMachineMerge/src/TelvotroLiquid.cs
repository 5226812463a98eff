using System;
using DotLiquid;
namespace TelvotroLiquidFilters
{
    public class TelvotroLiquid
    {
        public static string run(Hash vars, string template, string lineFeed, bool encode, string where) { throw new NotImplementedException(); }
    }
    public class SignHereDocList
    {
        public static string docList = "";
    }
}
