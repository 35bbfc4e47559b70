/*
 * Removes duplicates from a sequence by comparing a key chosen from each item rather than the
 * items themselves. DistinctBy wraps the key selector in GeneralPropertyComparer and passes it to
 * Enumerable.Distinct, which keeps the first item met for each key.
 */
namespace CarParking.Comm.Extension
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> property)
        {
            var expr = new GeneralPropertyComparer<T, TKey>(property);
            return items.Distinct(expr);
        }
    }
    public class GeneralPropertyComparer<T, TKey>: IEqualityComparer<T>
    {
        private Func<T, TKey> expr { get; set; }
        public GeneralPropertyComparer(Func<T, TKey> expr)
        {
            this.expr = expr;
        }
        public bool Equals(T left, T right)
        {
            var leftProp = expr.Invoke(left);
            var rightProp = expr.Invoke(right);
            // Two null keys count as equal and a null never equals a non-null key, which matches
            // GetHashCode mapping null to 0.
            if (leftProp == null && rightProp == null)
                return true;
            else if (leftProp == null ^ rightProp == null)
                return false;
            else
                return leftProp.Equals(rightProp);
        }
        public int GetHashCode(T obj)
        {
            var prop = expr.Invoke(obj);
            return prop == null ? 0 : prop.GetHashCode();
        }
    }
}
