/*
 * Trims surrounding whitespace from a value read through a getter and writes it back through a
 * setter, but only when the value is non-empty.
 */
namespace DorsaBex.UI.Helpers
{
    public class StringUtils
    {
        public static void TrimInput(Func<string> getter, Action<string> setter)
        {
            if (!string.IsNullOrEmpty(getter.Invoke()))
            {
                var value = getter.Invoke().Trim();
                setter.Invoke(value);
            }
        }
    }
}
