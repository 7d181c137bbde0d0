/*
 * String extensions for right-to-left text that reshape it through ArabicFixer or detect
 * Arabic-script characters.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UPersian.Utils
{
	public static class UPersianUtils
	{
		public static string RtlFix(this string str)
		{
			return ArabicSupport.ArabicFixer.Fix(str, true, false);
		}

		public static bool IsRtl(this string str)
		{
			bool isRtl = false;

			foreach (var c in str)
			{
				// Covers the Arabic block and Arabic Presentation Forms-B.
				if (c >= 0x0600 && c <= 0x06FF || c >= 0xFE70 && c <= 0xFEFF)
				{
					isRtl = true;
					break;
				}
			}

			return isRtl;
		}
	}
}
