/*
 * Checks that JSONFormatter carries an object graph through Serialise and
 * JSONFormatter.Deserialise. Scalars, enums, vectors, arrays, lists, dictionaries and nested
 * collections must come back equal, and strings must survive their escaping. With the plain
 * Serialise() call, an object met twice comes back as one shared instance, even one that points
 * back to the root. With Serialise(false), each reference is written as its own copy, and a cycle
 * is then refused with an exception. Reading skips a field the type does not have, even when its
 * value holds nested objects.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Serialisation;
using UnityEngine;
using Xunit;

public class JsonFormatterTests
{
    public enum Mood { Calm, Anxious }

    /// <summary>
    /// Has one field of each kind the formatter must handle; Friend and Home let a graph share
    /// objects and point back to its container.
    /// </summary>
    public class Survivor
    {
        public string Name;
        public int Age;
        public float Morale;
        public bool Injured;
        public Mood Mood;
        public Vector3 Position;
        public int[] Scores;
        public List<string> Notes = new List<string>();
        public Dictionary<string, int> Skills = new Dictionary<string, int>();
        public Survivor Friend;
        public long Id;
        public double Weight;
        public List<int[]> Shifts;
        public Dictionary<string, List<int>> Rota;
        public Group Home;
    }

    public class Group
    {
        public List<Survivor> Members = new List<Survivor>();
        public Survivor Leader;
    }

    [Fact]
    public void RoundTripKeepsValuesCollectionsAndSharedReferences()
    {
        // The name mixes quotes, backslashes and a trailing backslash to test escaping; Id at 1L
        // << 40 (1099511627776) is beyond int range, and Weight 0.1 has no exact binary form, so
        // both test that numbers come back exactly.
        var ann = new Survivor { Name = "Ann \"Doc\" of C:\\Camp\\", Age = 41, Morale = 0.75f, Injured = true, Mood = Mood.Anxious,
            Position = new Vector3(1.5f, -2f, 3f), Scores = new[] { 3, 1, 2 }, Id = 1L << 40, Weight = 0.1,
            Shifts = new List<int[]> { new[] { 6, 7 }, new[] { 22 } }, Rota = new Dictionary<string, List<int>> { ["Watch"] = new List<int> { 1, 2 } } };
        ann.Notes.Add("line one\nline two");
        ann.Skills["Cook"] = 3;
        var bob = new Survivor { Name = "Bob", Friend = ann };
        var group = new Group { Leader = bob };
        // Ann's Home points at the group being written, and Bob's Friend points at Ann, who is
        // written first as Members[0]; these are the shared and back references asserted below.
        ann.Home = group;
        group.Members.Add(ann);
        group.Members.Add(bob);

        var copy = JSONFormatter.Deserialise<Group>(group.Serialise());

        var a = copy.Members[0];
        Assert.Equal("Ann \"Doc\" of C:\\Camp\\", a.Name);
        Assert.Equal(41, a.Age);
        Assert.Equal(0.75f, a.Morale);
        Assert.True(a.Injured);
        Assert.Equal(Mood.Anxious, a.Mood);
        Assert.Equal(new Vector3(1.5f, -2f, 3f), a.Position);
        Assert.Equal(new[] { 3, 1, 2 }, a.Scores);
        Assert.Equal(new[] { "line one\nline two" }, a.Notes);
        Assert.Equal(3, a.Skills["Cook"]);
        Assert.Equal(1L << 40, a.Id);
        Assert.Equal(0.1, a.Weight);
        Assert.Equal(new[] { 6, 7 }, a.Shifts[0]);
        Assert.Equal(new[] { 22 }, a.Shifts[1]);
        Assert.Equal(new[] { 1, 2 }, a.Rota["Watch"]);
        // An object written once and referenced again comes back as one object.
        Assert.Same(copy.Members[1], copy.Leader);
        Assert.Same(a, copy.Leader.Friend);
        // A reference back to the object still being read is that object.
        Assert.Same(copy, a.Home);
    }

    [Fact]
    public void WithoutPreservedReferencesEachReferenceIsACopy()
    {
        var ann = new Survivor { Name = "Ann" };
        var group = new Group { Leader = ann };
        group.Members.Add(ann);

        // Ann is written twice here, once as Leader and once in Members, so two separate objects
        // are read back.
        var copy = JSONFormatter.Deserialise<Group>(group.Serialise(false));

        Assert.Equal("Ann", copy.Leader.Name);
        Assert.NotSame(copy.Leader, copy.Members[0]);
    }

    [Fact]
    public void AnObjectForAFieldNoLongerThereIsSkippedAndACycleWithoutReferencesIsRefused()
    {
        // Retired is not a Survivor field; its nested objects must be read past whole so that
        // Name, which comes after it, is still set.
        var read = JSONFormatter.Deserialise<Survivor>("{\"Retired\": {\"Since\": 3, \"Where\": {\"Town\": \"Ash\"}}, \"Name\": \"Ann\"}");
        Assert.Equal("Ann", read.Name);

        var ann = new Survivor { Name = "Ann" };
        // With references not kept, Ann as her own Friend would nest without end, so
        // Serialise(false) must throw rather than recurse.
        ann.Friend = ann;
        Assert.Throws<InvalidOperationException>(() => ann.Serialise(false));
    }
}
