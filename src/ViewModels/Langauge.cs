namespace Kindlian.ViewModels
{
    /// <summary>
    /// One entry of the options' language list (the spelling is the one its callers use).
    /// </summary>
    public class Langauge
    {
        public Langauge(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; }

        public string Code { get; }

        public override string ToString() => Name;
    }
}
