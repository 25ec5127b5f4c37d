/*
 * Rebuilds a GameOption from compiled content, always creating a new instance. It reads the main
 * image, action, description, total width and option name list in that fixed order, which has to
 * match the order the values were written in.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
#endregion

namespace XmlContentShared
{
    public class GameOptionTypeReader : ContentTypeReader<GameOption>
    {
        protected override GameOption Read(ContentReader input, GameOption existingInstance)
        {
            existingInstance = new GameOption();

            existingInstance.MainOption = input.ReadObject<MenuImage>();
            existingInstance.Action = (GameOption.Actions)input.ReadInt32();
            existingInstance.ActionDescription = input.ReadString();
            existingInstance.TotalWidth = input.ReadInt32();
            existingInstance.OptionsName.AddRange(input.ReadObject<List<string>>());           
            

            return existingInstance;
        }
    }
}
