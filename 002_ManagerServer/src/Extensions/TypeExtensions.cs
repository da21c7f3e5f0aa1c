/*
 * Tells whether a type is Nullable<T> over an enum: DayOfWeek? yes, int? no.
 */
using System;

namespace ManagerServer.Extensions
{
	public static class TypeExtensions
	{
		public static bool IsNullableEnum(this Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>) && t.GetGenericArguments()[0].IsEnum;
		}
	}
}
