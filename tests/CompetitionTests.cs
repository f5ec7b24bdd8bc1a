/*
 * xUnit tests of the competition records. The constructor builds a fresh DataBase with one
 * competition, two stages, a four-point course, two categories and three runners. Each test then
 * exercises one part: saving and reopening through a file, deletions cascading to results, drawing
 * start times, the XML start and result lists, failing lookups, point numbering and per-owner
 * filtering. AddRunner and SetResult work on the shared fixture fields, and Rows flattens an
 * exported table into strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Orienteering.Competition;
using Orienteering.Standard;
using Xunit;

public class CompetitionTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so no test sees another's changes.
    /// </summary>
    internal DataBase db = new DataBase();
    internal Competition comp;
    internal Stage stage1, stage2;
    internal Course course;
    internal Category h21, d21;
    internal Club club;
    internal Runner anna, bea, cyril;

    // Two stages, a course A through a start, two controls and a finish in stage 1,
    // categories H21 and D21 on it, and a club of three runners, each with a result in H21.
    public CompetitionTests()
    {
        comp = new Competition("Majstrovstvá", db);
        stage1 = new Stage(1, "Org", comp, db);
        stage2 = new Stage(2, "Org", comp, db);
        // Start and finish times in the tests are measured from this stage start.
        stage1.StartTime = new DateTime(2026, 5, 1, 10, 0, 0);
        // Start 1 and finish 1 share number 1; that is allowed because uniqueness holds only
        // within each kind of point.
        stage1.AddObject(new Start(10, 20, 1, stage1), db);
        stage1.AddObject(new Control(310, 20, 31, stage1), db);
        stage1.AddObject(new Control(310, 420, 32, stage1), db);
        stage1.AddObject(new Finish(10, 420, 1, stage1), db);
        course = new Course("A", stage1);
        // The course takes the very instances stored on the stage, looked up by number.
        course.AddObject(stage1.Start(1, db));
        course.AddObject(stage1.Control(31, db));
        course.AddObject(stage1.Control(32, db));
        course.AddObject(stage1.Finish(1, db));
        course.Save(db);
        h21 = new Category("H21", course, db);
        // The draw test expects these to give starts 5, 7 and 9 minutes after the stage start for
        // three runners.
        h21.FirstTime = 5;
        h21.Interval = 2;
        h21.Save(db);
        // D21 gets no Save call here, yet the tests expect it listed after H21, with FirstTime and
        // Interval both 0.
        d21 = new Category("D21", course, db);
        club = new Club(comp);
        club.Name = "Klub";
        club.Abbreviation = "KLB";
        club.Country = "SVK";
        club.Save(db);
        anna = AddRunner("Anna");
        bea = AddRunner("Bea");
        cyril = AddRunner("Cyril");
    }

    Runner AddRunner(string name)
    {
        Runner runner = new Runner(club);
        runner.Name = name;
        runner.Save(db);
        // Every runner gets a result in H21, so stage 1 has exactly one result per runner.
        new Result(h21, runner, db);
        return runner;
    }

    void SetResult(Runner runner, ResultType type, int minutes)
    {
        // Finds the runner's stage-1 result by name and sets both times from the stage start, so
        // the run time equals minutes.
        Result result = stage1.Result(runner.Name, db);
        result.ResultType = type;
        result.Start = stage1.StartTime;
        result.Finish = stage1.StartTime.AddMinutes(minutes);
        result.Save(db);
    }

    [Fact]
    public void SaveAndOpenKeepTheWholeCompetition()
    {
        // Only Anna gets a time; Bea and Cyril keep their default results.
        SetResult(anna, ResultType.Ok, 30);
        string path = Path.GetTempFileName();
        comp.Save(path, db);

        // A separate DataBase shows that the data comes back from the file, not from the records
        // in memory.
        DataBase opened = new DataBase();
        Competition back = Competition.Open(path, opened);
        File.Delete(path);

        Assert.Equal("Majstrovstvá", back.Name);
        Assert.Equal(new[] { 1, 2 }, back.Stages(opened).Select(s => s.Number));
        Stage stage = back.Stage(1, opened);
        Assert.Equal(stage1.StartTime, stage.StartTime);
        // Each point must keep its order, type, number and coordinates.
        Assert.Equal(new[] { "Start 1 10 20", "Control 31 310 20", "Control 32 310 420", "Finish 1 10 420" },
            stage.Objects(opened).Select(o => o.GetType().Name + " " + o.Number + " " + o.X + " " + o.Y));
        Course a = stage.Course("A", opened);
        // Start and finish both have number 1, so 1 appears at both ends.
        Assert.Equal(new[] { 1, 31, 32, 1 }, a.Objects.Select(o => o.Number));
        Assert.Equal(course.Length, a.Length);
        Assert.Equal(new[] { "H21 5 2", "D21 0 0" },
            a.Categories(opened).Select(c => c.Name + " " + c.FirstTime + " " + c.Interval));
        Club klub = back.Clubs("KLB", opened).Single();
        Assert.Equal(new[] { "Anna", "Bea", "Cyril" }, klub.Runners(opened).Select(r => r.Name));
        Result result = stage.Result("Anna", opened);
        Assert.Equal("H21", result.Category.Name);
        Assert.Equal(ResultType.Ok, result.ResultType);
        Assert.Equal(TimeSpan.FromMinutes(30), result.Finish - result.Start);
        // Stage 2 has no course and must come back with an empty list rather than failing.
        Assert.Empty(back.Stage(2, opened).Courses(opened));
    }

    [Fact]
    public void DeletedRunnerAndCategoryLeaveWithTheirResults()
    {
        // Deleting Bea removes her H21 result, leaving two.
        bea.Delete(db);
        Assert.Equal(new[] { "Anna", "Cyril" }, club.Runners(db).Select(r => r.Name));
        Assert.Empty(bea.Results(db));
        Assert.Equal(2, h21.Results(db).Count);

        // Deleting H21 takes the remaining results with it, so Anna has none left.
        h21.Delete(db);
        Assert.Equal(new[] { "D21" }, stage1.Categories(db).Select(c => c.Name));
        Assert.Empty(anna.Results(db));

        // The deletions must still hold after a save and reopen.
        string path = Path.GetTempFileName();
        comp.Save(path, db);
        DataBase opened = new DataBase();
        Competition back = Competition.Open(path, opened);
        File.Delete(path);
        Assert.Equal(new[] { "D21" }, back.Stage(1, opened).Categories(opened).Select(c => c.Name));
        Runner[] runners = back.Clubs(opened).Single().Runners(opened).ToArray();
        Assert.Equal(new[] { "Anna", "Cyril" }, runners.Select(r => r.Name));
        Assert.Empty(runners.SelectMany(r => r.Results(opened)));
    }

    [Fact]
    public void DrawTimesGivesEachRunnerItsOwnStart()
    {
        h21.DrawTimes(db);

        // Minutes from the stage start, sorted because the test does not fix which runner draws
        // which time.
        var starts = h21.Results(db).Select(r => (r.Start - stage1.StartTime).TotalMinutes).OrderBy(m => m);
        Assert.Equal(new double[] { 5, 7, 9 }, starts);
    }

    /// <summary>
    /// Exports to a temp file, loads it as XML and joins each /table/tr/tr row's cell texts with |,
    /// giving strings such as 1.|Bea|00:05:00.
    /// </summary>
    static string[] Rows(Action<string> export)
    {
        string path = Path.GetTempFileName();
        export(path);
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        File.Delete(path);
        return doc.SelectNodes("/table/tr/tr").Cast<XmlNode>()
            .Select(row => string.Join("|", row.ChildNodes.Cast<XmlNode>().Select(cell => cell.InnerText))).ToArray();
    }

    [Fact]
    public void StartListIsInStartOrder()
    {
        // Bea starts first and Anna last, so the list must reorder the runners rather than keep
        // the order they were added in.
        anna.Result(stage1, db).Start = stage1.StartTime.AddMinutes(9);
        bea.Result(stage1, db).Start = stage1.StartTime.AddMinutes(5);
        cyril.Result(stage1, db).Start = stage1.StartTime.AddMinutes(7);

        Assert.Equal(new[] { "1.|Bea|00:05:00", "2.|Cyril|00:07:00", "3.|Anna|00:09:00" },
            Rows(path => stage1.StartList(path, db)));
    }

    [Fact]
    public void ResultsRankOkByTimeThenListDisqualified()
    {
        // Anna is fastest but disqualified, so she comes after the ranked runners with no place
        // and DISQ instead of a time.
        SetResult(anna, ResultType.Disq, 20);
        SetResult(bea, ResultType.Ok, 40);
        SetResult(cyril, ResultType.Ok, 35);

        Assert.Equal(new[] { "1.|Cyril|00:35:00", "2.|Bea|00:40:00", "|Anna|DISQ" },
            Rows(path => stage1.Results(path, db)));
    }

    [Fact]
    public void LookUpsOfWhatIsNotThereThrowDoesntExist()
    {
        Assert.Throws<DoesntExist>(() => comp.Stage(3, db));
        Assert.Throws<DoesntExist>(() => stage2.Course("A", db));
        Assert.Throws<DoesntExist>(() => stage2.Category("H21", db));
        Assert.Throws<DoesntExist>(() => stage1.Start(2, db));
        // Number 1 belongs only to the start and finish, so looking for control 1 misses.
        Assert.Throws<DoesntExist>(() => stage1.Control(1, db));
        Assert.Throws<DoesntExist>(() => stage1.Finish(31, db));
        Assert.Throws<DoesntExist>(() => stage2.Result("Anna", db));
        Assert.Throws<DoesntExist>(() => stage1.Result("Nikto", db));
        Assert.Throws<DoesntExist>(() => course.Category("H35", db));
        Assert.Throws<DoesntExist>(() => anna.Result(stage2, db));
        // Stage number 2 is already taken in this competition, so creating it again throws
        // AlreadyExists.
        Assert.Throws<AlreadyExists>(() => new Stage(2, "", comp, db));
    }

    [Fact]
    public void AnObjectNumberIsUsedOnceInEachKind()
    {
        // The same kind and number as an existing point throws. Control 1 passes because number 1
        // belongs to other kinds, and control 31 on stage 2 passes because the check is per stage.
        Assert.Throws<AlreadyExists>(() => stage1.AddObject(new Control(0, 0, 31, stage1), db));
        Assert.Throws<AlreadyExists>(() => stage1.AddObject(new Start(0, 0, 1, stage1), db));
        stage1.AddObject(new Control(0, 0, 1, stage1), db);
        stage2.AddObject(new Control(0, 0, 31, stage2), db);

        // Controls are listed in the order they were added.
        Assert.Equal(new[] { 31, 32, 1 }, stage1.Controls(db).Select(c => c.Number));
        Assert.Equal(new[] { 31 }, stage2.Controls(db).Select(c => c.Number));
    }

    [Fact]
    public void ListsHoldOnlyTheirOwnersRecords()
    {
        // Records of another competition, club, course and category are added to check that none
        // leak into the fixture's lists.
        Stage other = new Stage(5, "", new Competition("Iné", db), db);
        new Course("B", stage2).Save(db);
        Club second = new Club(comp);
        second.Abbreviation = "DRU";
        second.Save(db);
        Runner dan = new Runner(second);
        dan.Save(db);
        // Dan's H21 on course B shares its name with stage 1's H21 but is a separate record.
        new Result(new Category("H21", stage2.Course("B", db), db), dan, db);

        Assert.Equal(new[] { 1, 2 }, comp.Stages(db).Select(s => s.Number));
        Assert.Equal(new[] { "KLB", "DRU" }, comp.Clubs(db).Select(c => c.Abbreviation));
        Assert.Equal(new[] { "A" }, stage1.Courses(db).Select(c => c.Name));
        Assert.Equal(new[] { "H21", "D21" }, stage1.Categories(db).Select(c => c.Name));
        Assert.Equal(new[] { "B" }, stage2.Courses(db).Select(c => c.Name));
        Assert.Single(stage2.Categories(db));
        Assert.Equal(new[] { 1 }, stage1.Starts(db).Select(s => s.Number));
        Assert.Equal(new[] { 1 }, stage1.Finishes(db).Select(f => f.Number));
        Assert.Empty(other.Objects(db));
        Assert.Equal(new[] { dan.Name }, second.Runners(db).Select(r => r.Name));
        // h21 keeps its three results; Dan's result belongs to the other H21.
        Assert.Equal(3, h21.Results(db).Count);
        Assert.Single(dan.Results(db));
        Assert.Equal(stage2.Number, dan.Result(stage2, db).Category.Course.Stage.Number);
    }
}
