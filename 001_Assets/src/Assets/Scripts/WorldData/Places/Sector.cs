/*
 * A top-level place under a Domain that owns the town-wide subsystems, such as the town map, time,
 * weather and scenario. Each subsystem is constructed with a reference back to this sector. Global
 * flags are not stored here; they are read through the parent Domain each time.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Timelogs;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.GlobalFlags;
using Dalrolin.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;

namespace Assets.Scripts.WorldData.Places
{
    public class Sector : PlaceData
    {
        /// <summary>
        /// The parent is cast to Domain, so a sector without a Domain parent throws here.
        /// </summary>
        public GlobalData Globals { get => (Hierarchy.Parent as Domain).GlobalFlags; }
        public PlayerData Players;
        public TownMapData TownMap;
        public ZombieData Zombies;
        public EventData Events;
        public TimeData Time;
        public ScenarioData Scenario;
        public Player.Shelf.CalendarData Calendar;
        public RoamingData Roamers;
        public WeatherData Weather;
        public BombardData Bombardment;

        public List<LightAgent> LightAgents = new List<LightAgent>();
        public int CustomGroupId = -1;

        public Sector(SectorTemplate template, Domain parent) : base(template, parent)
        {
            Players = new PlayerData(this);
            // This replaces the default box that the base constructor created with one anchored at
            // the origin and sized from the template. The players object is created before this
            // happens.
            Spatial = new BoxSpatial(new UnityEngine.Vector3(0f, 0f, 0f), new UnityEngine.Vector3(template.SpatialRules.Width, template.SpatialRules.Length, template.SpatialRules.Height));
            TownMap = new TownMapData(this);
            Zombies = new ZombieData(this);
            Scenario = new ScenarioData(this);
            Events = new EventData(this);
            Time = new TimeData(this);
            Weather = new WeatherData(this);
            Calendar = new Player.Shelf.CalendarData(this);
            Roamers = new RoamingData(this);
            Bombardment = new BombardData(this);
        }
    }
}
