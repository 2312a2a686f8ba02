/*
 * Holds a deserialized list of score providers, each mapping a target variable name to a formula
 * string. Lookups scan the array in order, compare names as StaticString, and return null when
 * none matches. Each provider tokenizes its formula into reverse Polish notation on first access
 * to Tokens and caches the result.
 */
using System.Xml.Serialization;
using Cyrotor;

public class ScoreProviderListDefinition : DatatableElement
{
    [XmlElement(ElementName = "ScoreProvider", Type = typeof(ScoreProvider))]
    public ScoreProvider[] ScoreProviders;

    public ScoreProviderListDefinition()
    {
    }

    public ScoreProviderListDefinition.ScoreProvider GetScoreProvider(StaticString variableName)
    {
        // If no ScoreProvider elements were deserialized this throws, because PostDeserialization
        // only logs that case.
        for (int i = 0; i < ScoreProviders.Length; i++)
        {
            if ((StaticString)ScoreProviders[i].VariableName == variableName)
                return ScoreProviders[i];
        }

        return null;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (ScoreProviders == null)
            Data.LogError("{0} {1} has no ScoreProviders", new object[] { this.GetType(), Name });
    }

    public class ScoreProvider
    {        
        [XmlElement("Formula")]
        public string Formula;

        [XmlAttribute("Target")]
        public string VariableName;

        private object[] tokens;

        public ScoreProvider()
        {
        }

        public object[] Tokens
        {
            get
            {
                // A failed tokenization leaves tokens null, so the next access tries again.
                if (this.tokens == null)
                {
                    try
                    {
                        this.tokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(this.Formula);
                        return this.tokens;
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }
                }
                return this.tokens;
            }
        }
    }
}
