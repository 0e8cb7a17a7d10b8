namespace AscentInstaller;

public abstract class FlashMapRegistry
{
    private static readonly List<VersionEntry> _versions = [];

    public static void Add(
        int modelNumber,
        FlashMemoryMap map,
        FirmwareVersion minFirmware,
        FirmwareVersion maxFirmware)
    {
        // Registration is not deduplicated, so adding the same model and version twice keeps both
        // entries, and lookups return whichever sorts or appears first.
        _versions.Add(new(modelNumber, map, minFirmware, maxFirmware));
    }

    public static FlashMemoryMap GetVersion(int modelNumber, int mapVersion)
    {
        // Returns null when no entry matches, so a caller that dereferences the result fails with
        // NullReferenceException rather than a descriptive error.
        return _versions
            .Where(e => e.Model == modelNumber && e.Map.MapVersion == mapVersion)
            .Select(e => e.Map)
            .FirstOrDefault();
    }

    public static FlashMemoryMap LatestVersionByModel(int modelNumber)
    {
        // First throws when the model has no registered maps. Entries with the same MapVersion
        // keep their registration order.
        return _versions
            .Where(e => e.Model == modelNumber)
            .Select(e => e.Map)
            .OrderByDescending(m => m.MapVersion)
            .First();
    }

    public static FlashMemoryMap VersionByFirmware(FirmwareInfo firmware)
    {
        // TargetModel is never assigned by the parameterless FirmwareInfo constructor, so this
        // line throws on an instance built that way.
        var model = firmware.TargetModel.ModelNumber;
        var version = firmware.Version;

        // As there is overlapping flash map/firmware version ranges, the approach here will use the
        // one with highest map version and minimum firmware version satisfying the given version.
        // A missing maximum firmware version leaves the range open-ended.
        return _versions
            .Where(e => e.Model == model && version >= e.MinFirmware && (e.MaxFirmware is null || version <= e.MaxFirmware))
            .OrderByDescending(e => e.Map.MapVersion)
            .Select(e => e.Map)
            .FirstOrDefault()
            ?? throw new InvalidOperationException(
                $"No flash map registered for model {model}, firmware {version}.");
    }

    // NOTE: Immutable record (use 'with'-expression or 'Deconstruct' if you want to mutate fields)
    private record VersionEntry(
        int Model,
        FlashMemoryMap Map,
        FirmwareVersion MinFirmware,
        FirmwareVersion MaxFirmware);
}
