/*
 * Small extension helpers: clamping an int into a range, comparing receiver endpoints by Address,
 * and building a " · "-separated text list where a shared ref flag records whether anything has
 * been written yet.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities
{
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using System;
	using System.Text;

	public static class ZalbeRaServicesExtensions
	{
		public static int Limit(this int input, int min, int max)
		{
			if (input >= min)
			{
				if (input <= max)
				{
					return input;
				}
				else
				{
					return max;
				}
			}
			else
			{
				return min;
			}
		}

		public static bool EqualTo(this IZalbeRaReceiverEndpoint lhs, IZalbeRaReceiverEndpoint rhs)
		{
			// The same reference, including both being null, counts as equal before the null
			// check.
			if (lhs == rhs)
			{
				return true;
			}
			if ((lhs == null) || (rhs == null))
			{
				return false;
			}

			if (String.Equals(lhs.Address, rhs.Address) == false)
			{
				return false;
			}

			return true;
		}

		public static StringBuilder Append(this StringBuilder builder, string value, ref bool append)
		{
			return Append(builder, string.Empty, value, ref append);
		}

		public static StringBuilder Append(this StringBuilder builder, string key, string value, ref bool append)
		{
			var noKey = String.IsNullOrWhiteSpace(key);
			var noValue = String.IsNullOrWhiteSpace(value);
			if (noKey && noValue)
			{
				return builder;
			}
			// The separator goes only between items, and blank entries leave the flag unchanged,
			// so "a", then "", then "b" gives "a · b".
			if (append)
			{
				builder.Append(" · ");
			}
			append = true;
			if (noKey)
			{
				builder.Append($"{value}");
			}
			else
			{
				if (noValue)
				{
					builder.Append($"{key}");
				}
				else
				{
					builder.Append($"{key}= {value}");
				}
			}
			return builder;
		}

    }
}
