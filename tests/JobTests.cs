using System.IO;
using System.Linq;
using LogCraneStorage.Example;
using Xunit;

namespace LogCraneStorage.Tests;

// One class, so that no two tests share the stand-ins' static state at once.
public class JobTests
{
    private static string[] Run(string world)
    {
        var output = new StringWriter();
        Host.Run(new StringReader(world), output);
        return output.ToString().Split('\n');
    }

    [Fact]
    public void UnloadMidWorldStopsFollowingStock()
    {
        string[] lines = Run("industry mill 0 0 logs 2 1\npile storage|mill|logs 0 0 seg-0 seg-1\nrun 1\nunload\nstock mill logs 2\nrun 4");
        Assert.Equal("info: LogCraneStorage 0.2.0 loaded", lines[0]);
        Assert.Equal(["storage|mill|logs: seg-0", "storage|mill|logs: seg-0", ""], lines[^3..]);
    }

    [Fact]
    public void WorldLoadStartsTheRunnerAndWorldUnloadStopsIt()
    {
        const string world = "industry mill 0 0 logs 2 0\npile storage|mill|logs 0 0 seg-0 seg-1\nrun 16";
        Run(world);
        // A runner left from the first world would scan this one too and log the pile twice.
        string[] lines = Run(world);
        Assert.Equal("storage|mill|logs:", lines[^2]);
        Assert.Single(lines, l => l.Contains("pile with"));
    }

    [Fact]
    public void ScanFindsNamedGroupsOfTwoSlicesOrMoreAtEachScan()
    {
        string[] lines = Run("industry mill 0 0 logs 2 0\npile storage|mill|logs 0 0 seg-0 seg-1 seg-3 cap-1\npile storage|mill 0 0 seg-0 seg-1\n" +
            "pile storage|mill|logs|x 0 0 seg-0 seg-1\npile storage|one|logs 0 0 seg-0\nrun 1\nremove storage|mill|logs\npile storage|yard|logs 0 0 seg-0 seg-1\nrun 14\nrun 2");
        Assert.Equal(2, lines.Count(l => l.Contains("pile with")));
        Assert.Contains("info: LogCraneStorage: mill logs pile with 2 slices at (0.00, 0.00, 0.00)", lines);
        Assert.Contains("storage|mill|logs: seg-3", lines);
        Assert.Equal(["storage|yard|logs: seg-0 seg-1", "storage|yard|logs:"], lines.Where(l => l.StartsWith("storage|yard")));
    }

    [Fact]
    public void PileShowsStockOfTheNearestStoringIndustry()
    {
        // The pile at x 500 stands exactly 500 m from the mill in game space, 400 m in world space.
        string[] lines = Run("origin 100 0\nindustry mill 100 0 logs 8 5\nindustry far 0 300 logs 8 8\npile storage|yard|logs -100 0 seg-0 seg-1 seg-2 seg-3 cap-1 cap-2 cap-3\n" +
            "pile storage|mill|logs 500 0 seg-0 seg-1\npile storage|mill|bark -100 0 seg-0 seg-1\nrun 2\nstock mill logs 5.2\nrun 2\nstock mill logs 5.4\nrun 2\nstock mill logs 0\nrun 2");
        Assert.Contains("info: LogCraneStorage: pile at (-100.00, 0.00, 0.00) follows 'mill' (logs)", lines);
        Assert.Equal(3, lines.Count(l => l.Contains(" -> ")));
        // 2.5 slices show 2; 2.6 keeps them; 2.7 redraws. Out of reach or with an unknown load, a pile warns once and stays.
        Assert.Equal(["storage|yard|logs: seg-0 seg-1 cap-2", "storage|yard|logs: seg-0 seg-1 cap-2", "storage|yard|logs: seg-0 seg-1 seg-2 cap-3", "storage|yard|logs:"],
            lines.Where(l => l.StartsWith("storage|yard")));
        Assert.Equal(2, lines.Count(l => l.StartsWith("warning:")));
        Assert.Equal(8, lines.Count(l => l.EndsWith(": seg-0 seg-1")));
    }
}
