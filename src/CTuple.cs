/*
 * Defines mutable generic holders for one, two, or ten to fifteen values, each in an auto-property
 * named Item1 onward with a public getter and setter. These are classes, so every instance is a
 * reference type: assigning it to another variable shares one object. A new instance holds each
 * type's default value until its items are set.
 */
namespace SystemCore
{
    /// <summary>
    /// Wraps a single value; because it is a class, code holding the same reference sees a change
    /// made through any one of them.
    /// </summary>
    public class CTuple<Type1>
    {
        public Type1 Item1 { get; set; }
    }

    /// <summary>
    /// Holds two independent values; setting Item1 leaves Item2 untouched, and either may stay null
    /// for reference types.
    /// </summary>
    public class CTuple<Type1, Type2>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
    }

    /// <summary>
    /// Ten-value holder; an instance created without an initializer has all ten items at their
    /// defaults, such as zero for int and null for string.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
    }

    /// <summary>
    /// Adds Item11 to the ten-value layout; there is no constructor, so values are given with an
    /// object initializer or with setters.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10, Type11>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
        public Type11 Item11 { get; set; }
    }

    /// <summary>
    /// Twelve-value holder with the same settable, default-initialized items.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10, Type11, Type12>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
        public Type11 Item11 { get; set; }
        public Type12 Item12 { get; set; }
    }

    /// <summary>
    /// Thirteen-value holder; like the others it defines no equality, so two instances with equal
    /// items still compare by reference.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10, Type11, Type12, Type13>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
        public Type11 Item11 { get; set; }
        public Type12 Item12 { get; set; }
        public Type13 Item13 { get; set; }
    }

    /// <summary>
    /// Fourteen-value holder; its items have no link to one another beyond sharing the instance.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10, Type11, Type12, Type13, Type14>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
        public Type11 Item11 { get; set; }
        public Type12 Item12 { get; set; }
        public Type13 Item13 { get; set; }
        public Type14 Item14 { get; set; }
    }

    /// <summary>
    /// Fifteen-value holder, the widest of these classes; Item15 is its last slot.
    /// </summary>
    public class CTuple<Type1, Type2, Type3, Type4, Type5, Type6, Type7, Type8, Type9, Type10, Type11, Type12, Type13, Type14, Type15>
    {
        public Type1 Item1 { get; set; }
        public Type2 Item2 { get; set; }
        public Type3 Item3 { get; set; }
        public Type4 Item4 { get; set; }
        public Type5 Item5 { get; set; }
        public Type6 Item6 { get; set; }
        public Type7 Item7 { get; set; }
        public Type8 Item8 { get; set; }
        public Type9 Item9 { get; set; }
        public Type10 Item10 { get; set; }
        public Type11 Item11 { get; set; }
        public Type12 Item12 { get; set; }
        public Type13 Item13 { get; set; }
        public Type14 Item14 { get; set; }
        public Type15 Item15 { get; set; }
    }
}
