/*
 * Describes popup content. A list holds property sets along with a popup type and a journey map
 * id. Each set can carry an action definition with a type, text, data and a reward.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Zalraria.Services.Models;

namespace Zalraria.Services
{
    public class ActionDefinition
    {
        public ActionType ActionType { get; set; }
        public string ActionText { get; set; }
        public string ActionData { get; set; }
        public Zalraria.Models.Reward Reward { get; set; }
    }    
    public class PopupProperties
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string Subtitle { get; set; }
        public string Content { get; set; }
        public bool IsReward { get; set; }
        public ActionDefinition ActionDefinition { get; set; }
    }

    public class PropertiesList
    {
        /// <summary>
        /// A public field with no initializer, so it is null until assigned.
        /// </summary>
        public List<PopupProperties> PropertiesElements;
        public PopupType popupType { get; set; }
        public string CustomerJourneyMapId { get; set; } = "";
    }
}
