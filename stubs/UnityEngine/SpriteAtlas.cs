// Stand-in for the game engine's sprite atlas: no art here, each sprite is a blank placeholder
// carrying the name asked for.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public Sprite GetSprite(string name)
        {
            Sprite s;
            if (!_sprites.TryGetValue(name, out s))
            {
                s = new Sprite();
                s.name = name;
                _sprites[name] = s;
            }
            return s;
        }
    }
}
