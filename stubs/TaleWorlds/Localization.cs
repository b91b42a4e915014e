// Stand-in for the game's TaleWorlds.Localization: a text that is shown as it is.
namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _text;

        public TextObject(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }
}
