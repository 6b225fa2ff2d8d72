/*
 * Declares a contract of string predicates and string transforms over one or two arguments, plus
 * an overload taking a params array, two character-array getters and four read-only character
 * properties.
 */
namespace A
{
    public interface DYJ
    {
        bool EB(string I);
        string FB(string I, string Z);
        bool GB(string I);
        bool HB(string I, string Z);
        string I(string I, string Z);
        string I(params string[] I);
        string IB(string I, char Z);
        string JB(string I, char Z);
        char[] KB();
        char[] LB();
        char MB { get; }
        char NB { get; }
        char OB { get; }
        char PB { get; }
        string Z(string I);
        string AB(string I);
        string BB(string I);
        string CB(string I);
        string DB(string I, string Z);
    }
}
