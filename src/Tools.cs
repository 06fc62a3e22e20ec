using System.Numerics;

// Money: whole numbers of any length, written as decimal strings.
public static class Tools {
	public static string Inc(string a, string b) {
		return (BigInteger.Parse(a) + BigInteger.Parse(b)).ToString();
	}

	// a - b, or "false" when b is larger than a.
	public static string Dec(string a, string b) {
		BigInteger x = BigInteger.Parse(a);
		BigInteger y = BigInteger.Parse(b);
		return y > x ? "false" : (x - y).ToString();
	}

	// a × b, where b may carry a fraction after '.' or ','; the fraction of the result is cut, or rounded.
	public static string Mult(string a, string b, bool round = false) {
		string[] parts = b.Replace(',', '.').Split('.');
		string fraction = parts.Length > 1 ? parts[1] : "";
		BigInteger scale = BigInteger.Pow(10, fraction.Length);
		BigInteger result = BigInteger.DivRem(BigInteger.Parse(a) * BigInteger.Parse(parts[0] + fraction), scale, out BigInteger rest);
		if (round && rest * 2 >= scale) result += 1;
		return result.ToString();
	}

	// Below 1000 in full; then two decimals and a suffix for each thousand: K, M, B, T, then aa, ab, and so on.
	public static string Abbr(string n) {
		BigInteger value = BigInteger.Parse(n);
		if (value < 1000) return value.ToString();
		int k = (value.ToString().Length - 1) / 3;
		string suffix = k <= 4 ? "KMBT"[k - 1].ToString() : "" + (char) ('a' + (k - 5) / 26) + (char) ('a' + (k - 5) % 26);
		BigInteger hundredths = value / BigInteger.Pow(10, 3 * k - 2);
		return hundredths / 100 + "." + (hundredths % 100).ToString("00") + suffix;
	}
}
