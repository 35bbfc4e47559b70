/*
 * Marks an enum type or member with the resource key of its display text, and reads those texts
 * back: GetFieldText gives the localized text of one value, GetFieldTexts lists every member of
 * an enum type with its value and text. A value without the attribute shows its name; a value the
 * enum does not define shows its number.
 */
using System.Reflection;

namespace CarParking.Comm.Helper
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
    public class EnumDescription : Attribute
    {
        /// <summary>资源键</summary>
        public string Text { get; }

        /// <summary>枚举值</summary>
        public int EnumValue { get; private set; }

        /// <summary>显示文本（按当前语言）</summary>
        public string EnumDisplayText => LocalizationHelper.GetString(Text);

        public EnumDescription(string text)
        {
            Text = text;
        }

        /// <summary>
        /// 获取枚举值的显示文本
        /// </summary>
        public static string GetFieldText(object enumValue)
        {
            if (enumValue == null) return "";
            var field = enumValue.GetType().GetField(enumValue.ToString()!, BindingFlags.Public | BindingFlags.Static);
            if (field == null) return enumValue.ToString()!;
            var attr = field.GetCustomAttribute<EnumDescription>(false);
            return attr == null ? field.Name : attr.EnumDisplayText;
        }

        /// <summary>
        /// 获取枚举类型全部成员的值与显示文本
        /// </summary>
        public static IEnumerable<EnumDescription> GetFieldTexts(Type enumType)
        {
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attr = field.GetCustomAttribute<EnumDescription>(false) ?? new EnumDescription(field.Name);
                yield return new EnumDescription(attr.Text) { EnumValue = Convert.ToInt32(field.GetValue(null)) };
            }
        }
    }
}
