/*
 * Converts between a packed color int and hex text. The int holds alpha in its top byte, then red,
 * green and blue, while the text puts alpha last, as #RRGGBBAA.
 */
using System;

namespace DataDash.IO.Extensions;

public static class BeltadorColorExtensions
{
    public static string GetHexFromRgba8(this int color)
    {
        // Example: 0x44112233 gives "#11223344".
        return "#" + ((color >> 16) & 0xFF).ToString("X2") + ((color >> 8) & 0xFF).ToString("X2") + (color & 0xFF).ToString("X2") + ((color >> 24) & 0xFF).ToString("X2");
    }
    
    public static int GetRgba8FromHex(this string hexString)
    {
        if (hexString.StartsWith("#"))
        {
            hexString = hexString[1..];
        }

        if (hexString.Length == 8)
        {
            // Any alpha pair is dropped and the result always gets alpha FF, so "#11223344"
            // returns 0xFF112233; text shorter than six hex digits makes Substring throw.
            hexString = hexString[..6];
        }
        int r = System.Convert.ToInt32(hexString.Substring(0, 2), 16);
        int g = System.Convert.ToInt32(hexString.Substring(2, 2), 16);
        int b = System.Convert.ToInt32(hexString.Substring(4, 2), 16);
        
        int rgba = (0xFF << 24) | (r << 16) | (g << 8) | b;
        
        return rgba;
    }
}
