namespace Balancity
{
    /// <summary>
    /// Kind of a block. The values are stored in scenes, prefabs, assets and saves, so the real
    /// types stay contiguous from Basic = 0 in this order. Max (also NUM_TYPES) is the count and
    /// None stands for "any type".
    /// </summary>
    public enum BlockType
    {
        Basic = 0,
        Residential,
        Office,
        PowerPlant,
        Windmill,
        SolarPlant,
        Tree,
        Terrace,
        Highway,
        Elevator,
        TrainStation,
        FireStation,
        PoliceStation,
        Hospital,
        PlaneTunnel,
        ControlTower,
        SpecialBuilding,
        Max,
        NUM_TYPES = Max,
        None = -1
    }
}
