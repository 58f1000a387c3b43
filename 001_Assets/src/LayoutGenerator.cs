/*
 * Lays out the child partitions of a location as axis-aligned boxes on an integer grid, and then
 * links them with portals. SimpleGenerate takes points from a square grid and assigns each one a
 * partition template, using per-parent min, max and weight rules. ComplexGenerate first lays a
 * horizontal corridor. It attaches each queued child along the current hallway and adds a new
 * hallway segment whenever a child does not fit. After that it trims the hallways, fills gaps
 * beside them with grown filler spaces, and shifts everything to add padding. It tiles the free
 * cells with outdoor partitions and adds windows and doors, using a breadth-first search so every
 * indoor room reaches a corridor. All helpers share one partitions list, which serves both as the
 * overlap register and as the output, so the order of the steps matters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity;
using UnityEngine;

public static class LayoutGenerator
{
    #region LEGACY

    /// <summary>
    /// Legacy function! 
    /// </summary>
    public static void SimpleGenerate( Location location, ModuleTemplates moduleTemplates, int forcedMin = 5, int forcedMax = 20 )
    {
        // Keeps only the partition templates whose ParentRules contain this location's template
        // with a positive weight, and maps each one to its min/max/weight rule for this parent.
        Dictionary<PartitionTemplate, MinMaxWeight> possibleTemplates =
            moduleTemplates.PlaceTemplates.GetPartitionTemplates()
                .Where( rTemplate => rTemplate.ParentRules.ContainsKey( location.Template ) )
                .Select( rTemplate => new { rTemplate, rules = rTemplate.ParentRules[location.Template] } )
                .Where( rData => rData.rules.Weight > 0 )
                .Select( rData => new { rData.rTemplate, rData.rules } )
                .ToDictionary( x => x.rTemplate, x => x.rules );


        // The room budget is the location's ChildLimit, rounded, but never below forcedMin; for
        // example, 7.4 with forcedMin 5 gives 7.
        int maxNumberRooms = System.Math.Max( forcedMin, (int)System.Math.Round( (double)location.Template.ChildLimit.ComputeValue() ) );
        List<Point> desiredLayout = new List<Point>();

        // The grid side is ceil(sqrt(budget)), so a budget of 7 gives 3x3 = 9 points, which is
        // enough to hold it; points are queued column by column because x is the outer loop.
        for ( int x = 0; x < (int)System.Math.Ceiling( System.Math.Sqrt( maxNumberRooms ) ); x++ ) {
            for ( int y = 0; y < (int)System.Math.Ceiling( System.Math.Sqrt( maxNumberRooms ) ); y++ ) {
                desiredLayout.Add( new Point( x, y ) );
            }
        }

        Queue<Point> openSpots = new Queue<Point>( desiredLayout );

        // A per-template tally of placed partitions, which starts at zero and drives the min/max
        // eligibility test below.
        Dictionary<PlaceTemplate, int> placedRooms =
            possibleTemplates.ToDictionary( x => (PlaceTemplate)x.Key, x => 0 );

        // Caps the number of filled points at forcedMax; with the defaults and a budget of 30,
        // only 20 points are used.
        int maxRooms = Mathf.Min( forcedMax, maxNumberRooms );

        int nSpotsLeft = maxRooms;
        
        // Each pass consumes one grid point, so unused points simply stay empty.
        while ( openSpots.Any() && nSpotsLeft > 0 )
        {
            nSpotsLeft--;

            Point spot = openSpots.Dequeue();

            // A template stays eligible while it is below a positive minimum, or below a positive
            // maximum, or when min and max are both zero, which means unbounded. For example, min
            // 2 and max 0 with 2 placed is dropped, while min 0 and max 3 with 1 placed stays.
            List<KeyValuePair<PartitionTemplate, MinMaxWeight>> possible = possibleTemplates
                .Select( lT => new { lT, min = lT.Value.Min } )
                .Select( a => new { a, max = a.lT.Value.Max } )
                .Where( x => ( x.a.min > 0 && placedRooms[x.a.lT.Key] < x.a.min ) ||
                            ( x.max > 0 && placedRooms[x.a.lT.Key] < x.max ) || x.a.min + x.max == 0 )
                .Select( x => x.a.lT ).ToList();

            // Once every template has hit its limits, the remaining points are left unfilled.
            if ( !possible.Any() )
            {
                break;
            }
            
            // Templates still short of their minimum win first, in dictionary order. When none
            // qualify, FirstOrDefault returns a default pair whose Key is null, which triggers the
            // weighted pick.
            PartitionTemplate room = possible.FirstOrDefault( t => t.Value.Min > 0 && placedRooms[t.Key] < t.Value.Min ).Key;

            if ( room == null )
            {
                // Otherwise one eligible template is drawn at random, in proportion to its Weight.
                room = possible.RandomElementByWeight( x => x.Value.Weight ).Key;
            }

            // The grid point becomes the partition's position with z = 0; the new Partition is
            // only used here to update the tally.
            Partition newRoom = new Partition( room, location, new Vector3( spot.X, spot.Y, 0 ) );
            placedRooms[newRoom.Template] += 1;
        }
    }
    #endregion

    // We want a series of corridors from which we can connect partitions.
    // New partitions are created in open spaces.
    // Hallways are logical construct used to create adjacency for room/building partitions

    // Direction of partitions (horizontal/vertical), determined by dimensions i.e. whichever is larger of width and length

    // The layout and hallways deliniative these decisions and allow us to "connect" partitions together.

    public static void ComplexGenerate(Location location, ModuleTemplates moduleTemplates )
    {
        // Bounds the placement loop; every dequeue costs one unit, including partitions that are
        // requeued after a failed fit.
        const int MAX_SANITY = 100;

        // Both templates are found by name, and First throws if either is missing from the module
        // templates.
        PartitionTemplate template = moduleTemplates.PlaceTemplates.GetPartitionTemplates().First( t => t.Name == "Open space" );
        PartitionTemplate outdoorTemplate = moduleTemplates.PlaceTemplates.GetPartitionTemplates().First( t => t.Name == "Outdoor space" );

        // Get the hierarchy of partitions
        Queue<Partition> generationQueue =
            new Queue<Partition>( location.Hierarchy.Children.Cast<Partition>() );

        // placedRooms collects only the hallway segments made in this method, while partitions
        // registers everything that is placed and is the list used for overlap tests.
        List<Partition> placedRooms = new List<Partition>();
        List<Partition> partitions = new List<Partition>();

        // Each hallway segment is 1.5 times the largest dimension among the children, rounded up;
        // a largest dimension of 4 gives hallways 6 long. Max throws if the location has no
        // children.
        int minSize = (int)Mathf.Ceil( generationQueue.Max( c => c.Spatial.LargestDimension() ) * 1.5f );

        // Mandatory corridor start
        PlaceRoom( location, template, 0, 0,  minSize, 1, partitions, placedRooms );
        // The first hallway is a minSize x 1 strip at the origin, so GetDirection reports it as
        // horizontal whenever minSize > 1.
        Partition currentHallway = placedRooms.First();
        // Assigned only in the horizontal branch and read by the vertical branch. Because the
        // first hallway is horizontal, a horizontal extension always happens before any vertical
        // one.
        Partition previous = null;

        int sanity = MAX_SANITY;
        while ( generationQueue.Any() && sanity > 0 )
        {
            sanity -= 1;
            // A partition that fails to fit is pushed to the back of the queue after a new hallway
            // segment exists, so it gets another try later.
            Partition current = generationQueue.Dequeue();

            // Try to place the room on the hallway
            if ( TryPlaceRoomOnHallway( currentHallway, current, partitions ) )
            {
                continue;
            }

            // We could not fit the partition into the hallway.
            // We need to expand the hallway vertically, add a new room, and put the new room next to the existing
            // currentHallway
            
            // This operates differently depending on the hallway orientation. 
            if ( GetDirection( currentHallway ) == Orientations.HORIZONTAL )
            {
                // The horizontal hallway is first cut back to the farthest X2 of its non-corridor
                // neighbours, then widened by one cell. The new vertical hallway at X2 - 1 stands
                // on that extra cell; for example, a trim to X2 = 8 widens to 9 and puts the new
                // hallway at x = 8.
                TrimHallway( currentHallway, partitions );
                currentHallway.Spatial.Width += 1f;
                
                previous = currentHallway;

                // Branch up or down at random, flipping to the other side on overlap
                if ( Coin.Toss() )
                {
                    PlaceRoom(location, template, 
                        (int)previous.Spatial.X2 - 1, (int)previous.Spatial.Y + 1, 1, minSize, partitions, placedRooms );
                    Partition newHallway = placedRooms.Last();
                    if ( IsOverlap( newHallway, partitions ) )
                    {
                        newHallway.Spatial.Y = previous.Spatial.Y - minSize;
                    }
                }
                else
                {
                    PlaceRoom(location, template, 
                        (int)previous.Spatial.X2 - 1, (int)previous.Spatial.Y - minSize, 1, minSize, partitions, placedRooms );
                    Partition newHallway = placedRooms.Last();
                    if ( IsOverlap( newHallway, partitions ) )
                    {
                        newHallway.Spatial.Y = previous.Spatial.Y + 1f;
                    }
                }
            }
            else
            {
                // From a vertical hallway, the next horizontal segment (minSize x 1) continues
                // from the previous horizontal hallway's X2 and Y, to the right of the vertical
                // column.
                PlaceRoom(location, template, (int)( previous.Spatial.X2 ), (int)( previous.Spatial.Y ), minSize, 1, partitions, placedRooms );
            }

            // Current hallway is now last hallway placed.
            currentHallway = placedRooms.Last();
            

            // Requeued at the back, so the partitions already waiting get a try on the new hallway
            // first.
            generationQueue.Enqueue( current );
        }

        // sanity check
        if ( sanity == 0 ) {
            throw new System.Exception( "Blew sanity check" );
        }

        // The final hallway, if horizontal, is trimmed here because the loop only trims a
        // horizontal hallway when it branches off it.
        if ( ( GetDirection( currentHallway ) == Orientations.HORIZONTAL ) ) {
            TrimHallway( currentHallway, partitions );
        }

        // Have to go back and do this because when I placed Y could be negative and trimming would get fucky
        foreach ( Partition hallway in placedRooms.Where( h => GetDirection( h ) == Orientations.VERTICAL ) ) {
            // Vertical hallways are trimmed only after every room has been placed, so their
            // adjacency reflects the final set of rooms.
            TrimHallway( hallway, partitions );
        }

        // Finish up with the leftover chunks
        TryAddFiller( partitions, template );
        GenerateOutdoorSpaces( outdoorTemplate, partitions, 5, 5 );

        foreach ( Partition room in partitions.Where( r => !r.IsOutdoor ) ) {
            // Every partition that is not outdoor, corridors included, tries to get centreline
            // portals toward the outdoor partitions, with 0.5f as the last argument.
            location.EntranceInfo.TryAddCentrelinePortals( room, partitions.Where( o => o.IsOutdoor ).ToList(), false, 0.5f );
        }

        // Windows reference outdoor spaces, they need to match up

        // Check windows for outdoor spaces
        HashSet<Partition> windowedRooms = new HashSet<Partition>( location.EntranceInfo.Windows.Select( x => x.GetInnerRoom() ) );
        // When fewer than five rooms have windows, windowless rooms are tried again with 1f as the
        // last argument, until five successes in total are reached.
        if ( windowedRooms.Count < 5 ) {
            IEnumerable<Partition> nonWindowRooms = partitions.Where( r => r.IsRoom && !windowedRooms.Contains( r ) );
            int count = windowedRooms.Count;
            
            
            foreach ( Partition room in nonWindowRooms ) {
                if ( location.EntranceInfo.TryAddCentrelinePortals( room, partitions.Where( o => o.IsOutdoor ).ToList(), false, 1f ) ) {
                    // Counts successful portal calls, starting from the number of already-windowed
                    // rooms.
                    count++;
                }

                if ( count >= 5 )
                    break;
            }
        }

        // VERY IMPORTANT
        // Use an algorithm to "clean up" the structure.

        // For now the approach I'm taking is to connect every outdoor and corridor to every other
        location.Hierarchy.ConnectChildren( partitions.Where( r => r.IsOutdoor ).Cast<PlaceData>() );
        // Corridors are linked to each other as one group, in the same way as the outdoor
        // partitions just above.
        location.Hierarchy.ConnectChildren( partitions.Where( r => r.IsCorridor ).Cast<PlaceData>() );

        // Connect the rooms as well
        List<Partition> roomRegister = partitions.Where( r => r.IsRoom ).Shuffle().ToList();
        // After shuffling, half of the rooms, rounded down, are offered portals from each
        // corridor; 7 rooms gives 3.
        List<Partition> rooms = roomRegister.Take( roomRegister.Count / 2 ).ToList();
        foreach ( Partition room in partitions.Where( r => r.IsCorridor ).ToList() ) {
            location.EntranceInfo.TryAddCentrelinePortals( room, rooms, false, 0.5f );
        }

        // Connect all indoor portals.  This is enforced by layout generation not you! Don't fuck with this!
        // We are ensuring that all interior rooms are connected.
        var roomGraph = new Dictionary<Partition, List<Partition>>();

        // The adjacency graph covers indoor partitions only and is built once with pairwise
        // AdjacentTo checks, so portals added later do not change it.
        var indoorRooms = partitions.Where( r => r.IsIndoor ).ToList();

        foreach ( var room in indoorRooms ) {
            roomGraph.Add( room, new List<Partition>() );

            foreach ( var otherRoom in indoorRooms ) {
                if ( room != otherRoom && room.Spatial.AdjacentTo( otherRoom.Spatial ) ) {
                    roomGraph[room].Add( otherRoom );
                }
            }
        }

        // Iterate organically over the rooms, a room must have an adjacency to a corridor
        // Path find until we find a corridor
        foreach ( var room in indoorRooms ) {
            // Rooms already connected to some indoor partition are skipped. Any other room is
            // routed through adjacent indoor partitions to the nearest corridor.
            if ( !room.Hierarchy.Connections.Any( c => ( (Partition)c ).IsIndoor ) ) {
                // The path is used as starting at the room itself, with a corridor as its last
                // node.
                var path = NumericUtilities.SimpleBFSPath( room, roomGraph, x => x.IsCorridor );

                // A one-node path is accepted only when the location has exactly one corridor;
                // otherwise a diagnostic exception is raised.
                if ( path.Count == 1 ) 
                    if ( indoorRooms.Count( r => r.IsCorridor ) != 1 ) {
                        StringBuilder sb1 = new StringBuilder();
                        sb1.AppendLine( $"Tried to find path to nearest connection, but only one node found? Loc template: {location.Template.Name}" );
                        sb1.AppendLine( $"Room: {room.Template.Name} {room.Spatial} -> {path.First().Template.Name} {path.First().Spatial}" );
                        sb1.AppendLine( $"Total indoor partitions: {indoorRooms.Count}" );
                        sb1.AppendLine( $"Total corridors: {indoorRooms.Count( r => r.IsCorridor )}" );
                        sb1.AppendLine( $"Total rooms: {indoorRooms.Count( r => r.IsRoom )}" );

                        throw new System.Exception( sb1.ToString() );
                    }

                // A two-node path means the room touches a corridor directly, so a portal goes on
                // their shared boundary.
                if ( path.Count == 2 )
                    location.EntranceInfo.AddPortalOnCommonBoundary( path[0], path[1] );

                // Adds a portal between each consecutive pair of nodes on the path that is not
                // already connected.
                for ( int i = 0; i < path.Count - 1; i++ ) {
                    var first = path[i];
                    var second = path[i + 1];

                    if ( !first.Hierarchy.Connections.Contains( second ) )
                        location.EntranceInfo.AddPortalOnCommonBoundary( path[i], path[i + 1] );
                }
            }
        }



        // Border data and agent positions are refreshed only after all partitions have their final
        // coordinates.
        location.Borders.SetBorderData();

        foreach ( var agent in location.Agents.AgentsHere ) {
            MovementController.UpdateAgentPosition( agent );
        }

        StringBuilder sb = new StringBuilder();
        sb.AppendLine( "LOC: " + location.Spatial );
        foreach ( var room in partitions ) {
            // Any overlap still present at this point is only logged; generation does not fail.
            if ( IsOverlap( room, partitions ) ) {
                Dalrolin.Unity.Debugging.Log( $"******* Overlap found {location.Spatial}" );
            }
            sb.AppendLine( "... " + room.Template.Name + " " + room.Spatial );
        }
    }

    private static void PlaceRoom( Location loc, PartitionTemplate template, int x, int y, params List<Partition>[] roomRegisters ) {
        // Uses the template's own SpatialRules width and length, truncated to int.
        PlaceRoom( loc, template, x, y, (int)template.SpatialRules.Width, (int)template.SpatialRules.Length, roomRegisters );
    }

    /// <summary>
    /// Creates the partition at (x, y, 0) with size (width, length, template height) and adds that
    /// same instance to every register passed in.
    /// </summary>
    private static void PlaceRoom( Location loc, PartitionTemplate template, int x, int y, int width, int length, params List<Partition>[] roomRegisters ) {
        Partition newPartition = new Partition( template, loc, new Vector3( x, y, 0 ),
            new Vector3( width, length, template.SpatialRules.Height ) );

        foreach ( var register in roomRegisters ) {
            register.Add( newPartition );
        }
    }

    /// <summary>
    /// Rotates the room so its longer side runs along the hallway, then slides it in unit steps
    /// from the hallway's start. At each step it tries one side of the hallway and then the other.
    /// On success the room is added to roomRegister; on failure the room keeps its last trial
    /// position.
    /// </summary>
    private static bool TryPlaceRoomOnHallway( Partition hallway, Partition room, List<Partition> roomRegister)
    {
        switch ( GetDirection( hallway ) )
        {
            case Orientations.HORIZONTAL:

                // Along a horizontal hallway the room must be at least as wide as it is long.
                if ( room.Spatial.Length > room.Spatial.Width )
                    room.Spatial.Rotate();

                // For a hallway spanning X 0..6 and a room 4 wide, x = 0, 1 and 2 are tried, and x
                // = 3 gives X2 = 7, which exceeds 6 and returns false.
                for ( float x = hallway.Spatial.X; x < hallway.Spatial.X2; x++ )
                {
                    room.Spatial.X = x;

                    // Out of bounds
                    if ( room.Spatial.X2 > hallway.Spatial.X2 )
                        return false;
                    
                    // Try up
                    float y = hallway.Spatial.Y2;
                    // First tries with the room's bottom on the hallway's Y2 edge; if that
                    // overlaps, tries with the room's top on the hallway's Y edge.
                    room.Spatial.Y = y;

                    if ( IsOverlap( room, roomRegister ) )
                    {
                        room.Spatial.Y = hallway.Spatial.Y - room.Spatial.Length;
                        
                        // Try down
                        if ( IsOverlap( room, roomRegister ) )
                            continue;
                    }
                    
                    roomRegister.Add( room );

                    return true;
                }

                break;

            case Orientations.VERTICAL:
                // Along a vertical hallway the room must be at least as long as it is wide.
                if ( room.Spatial.Length < room.Spatial.Width )
                    room.Spatial.Rotate();

                // If the hallway's Y is non-negative, rooms are stacked upward from Y. If Y is
                // negative, they are stacked downward from Y2.
                if ( hallway.Spatial.Y >= 0 )
                {
                    for ( float y = hallway.Spatial.Y; y < hallway.Spatial.Y2; y++ )
                    {
                        room.Spatial.Y = y;

                        // Out of bounds
                        if ( room.Spatial.Y2 > hallway.Spatial.Y2 )
                            return false;

                        // Tries the right side (X2) first, then the left side, where the room's
                        // right edge sits on the hallway's X.
                        float x = hallway.Spatial.X2;
                        room.Spatial.X = x;

                        if ( IsOverlap( room, roomRegister ) )
                        {
                            room.Spatial.X = hallway.Spatial.X - room.Spatial.Width;

                            if ( IsOverlap( room, roomRegister ) )
                                continue;
                        }

                        roomRegister.Add( room );

                        return true;
                    }
                }
                else
                {
                    for ( float y = hallway.Spatial.Y2; y >= hallway.Spatial.Y; y-- )
                    {
                        // The room's top edge sits at y; the scan stops once the room's bottom
                        // would pass below the hallway's bottom.
                        room.Spatial.Y = y - room.Spatial.Length;

                        // Out of bounds
                        if ( room.Spatial.Y1 < hallway.Spatial.Y1 )
                            return false;

                        float x = hallway.Spatial.X2;
                        room.Spatial.X = x;

                        if ( IsOverlap( room, roomRegister ) )
                        {
                            room.Spatial.X = hallway.Spatial.X - room.Spatial.Width;

                            if ( IsOverlap( room, roomRegister ) )
                                continue;
                        }

                        roomRegister.Add( room );

                        return true;
                    }
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// For each side of each hallway, walks the cells just outside that side. It records the first
    /// free cell and the next occupied cell after it, turns the free run between them into a filler
    /// partition one cell thick, then grows the filler away from the hallway. If the free run
    /// reaches the hallway's end with no occupied cell, no filler is made.
    /// </summary>
    private static bool TryAddFiller( List<Partition> placedRooms, PartitionTemplate fillerTemplate)
    {
        // West of hallways
        foreach ( Partition hallway in placedRooms.Where( r => r.IsCorridor && GetDirection( r ) == Orientations.HORIZONTAL ).ToList() ) {
            Point p1 = new Point( 0, 0 );
            Point p2 = new Point( 0, 0 );

            bool found = false, foundTwo = false;

            // Find a point on the surface of the hallway, then find another in the same direction
            for ( float x = hallway.Spatial.X1; x <= hallway.Spatial.X2; x++ ) {
                // Probes the row at the hallway's Y2 edge.
                float y = hallway.Spatial.Y2;

                // A cell is free when no partition other than this hallway contains it.
                if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)y ) ) ) {
                    if ( !found ) {
                        p1 = new Point( x, y );
                        found = true;
                    }
                }
                else if ( found ) {
                    p2 = new Point( x, y );
                    foundTwo = true;
                    break;
                }
            }

            // Do sanity checks
            if ( found && foundTwo ) {
                // If the free run starts at x = 3 and x = 6 is occupied, the filler spans X 3..6
                // in a single row, giving width 3 and length 1.
                BoxSpatial filler = new BoxSpatial() { X1 = p1.X, X2 = p2.X, Y1 = p1.Y, Y2 = p2.Y + 1 };
                PlaceRoom( (Location)placedRooms.First().Hierarchy.Parent, fillerTemplate, (int)filler.X, (int)filler.Y, (int)filler.Width, (int)filler.Length, placedRooms );

                Grow( placedRooms, placedRooms.Last(), BoxSpatial.Directions.NORTH );
            }
        }

        // East of hallways
        foreach ( Partition hallway in placedRooms.Where( r => r.IsCorridor && GetDirection( r ) == Orientations.HORIZONTAL ).ToList() ) {
            Point p1 = new Point( 0, 0 );
            Point p2 = new Point( 0, 0 );

            bool found = false, foundTwo = false;

            // Find a point on the surface of the hallway, then find another in the same direction
            for ( float x = hallway.Spatial.X1; x <= hallway.Spatial.X2; x++ ) {
                // Probes the row just below the hallway's Y edge.
                float y = hallway.Spatial.Y - 1;

                if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)y ) ) ) {
                    if ( !found ) {
                        p1 = new Point( x, y );
                        found = true;
                    }
                }
                else if ( found ) {
                    p2 = new Point( x, y );
                    foundTwo = true;
                    break;
                }
            }

            // Do sanity checks
            if ( found && foundTwo ) {
                BoxSpatial filler = new BoxSpatial() { X1 = p1.X, X2 = p2.X, Y1 = p1.Y, Y2 = p2.Y + 1 };
                PlaceRoom( (Location)placedRooms.First().Hierarchy.Parent, fillerTemplate, (int)filler.X, (int)filler.Y, (int)filler.Width, (int)filler.Length, placedRooms );

                Grow( placedRooms, placedRooms.Last(), BoxSpatial.Directions.SOUTH );
            }
        }

        // North of vertical
        foreach ( Partition hallway in placedRooms.Where( r => r.IsCorridor && GetDirection( r ) == Orientations.VERTICAL ).ToList() ) {
            Point p1 = new Point( 0, 0 );
            Point p2 = new Point( 0, 0 );

            bool found = false, foundTwo = false;

            // Find a point on the surface of the hallway, then find another in the same direction
            if ( hallway.Spatial.Y1 < 0 ) {
                for ( float i = hallway.Spatial.Y2; i <= hallway.Spatial.Y1; i++ ) {
                    float x = hallway.Spatial.X2;

                    if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)i ) ) ) {
                        if ( !found ) {
                            p1 = new Point( x, i );
                            found = true;
                        }
                    }
                    else if ( found ) {
                        p2 = new Point( x, i );
                        foundTwo = true;
                        break;
                    }
                }
            }
            else {
                for ( float i = hallway.Spatial.Y1; i <= hallway.Spatial.Y2; i++ ) {
                    float x = hallway.Spatial.X2;

                    if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)i ) ) ) {
                        if ( !found ) {
                            p1 = new Point( x, i );
                            found = true;
                        }
                    }
                    else if ( found ) {
                        p2 = new Point( x, i );
                        foundTwo = true;
                        break;
                    }
                }
            }


            // Do sanity checks
            if ( found && foundTwo ) {
                // The filler for a vertical hallway is one column wide and spans p1.Y to p2.Y.
                BoxSpatial filler = new BoxSpatial() { X1 = p1.X, X2 = p2.X + 1, Y1 = p1.Y, Y2 = p2.Y };
                PlaceRoom( (Location)placedRooms.First().Hierarchy.Parent, fillerTemplate, (int)filler.X, (int)filler.Y, (int)filler.Width, (int)filler.Length, placedRooms );

                Grow( placedRooms, placedRooms.Last(), BoxSpatial.Directions.EAST );
            }
        }

        // South of vertical
        foreach ( Partition hallway in placedRooms.Where( r => r.IsCorridor && GetDirection( r ) == Orientations.VERTICAL ).ToList() ) {
            Point p1 = new Point( 0, 0 );
            Point p2 = new Point( 0, 0 );

            bool found = false, foundTwo = false;

            // Find a point on the surface of the hallway, then find another in the same direction
            if ( hallway.Spatial.Y1 < 0 ) {
                for ( float i = hallway.Spatial.Y2; i <= hallway.Spatial.Y1; i++ ) {
                    // Probes the column just left of the hallway's X edge.
                    float x = hallway.Spatial.X - 1;

                    if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)i ) ) ) {
                        if ( !found ) {
                            p1 = new Point( x, i );
                            found = true;
                        }
                    }
                    else if ( found ) {
                        p2 = new Point( x, i );
                        foundTwo = true;
                        break;
                    }
                }
            }
            else {
                for ( float i = hallway.Spatial.Y1; i <= hallway.Spatial.Y2; i++ ) {
                    float x = hallway.Spatial.X - 1;

                    if ( !placedRooms.Any( p => p != hallway && p.Spatial.PointInside( (int)x, (int)i ) ) ) {
                        if ( !found ) {
                            p1 = new Point( x, i );
                            found = true;
                        }
                    }
                    else if ( found ) {
                        p2 = new Point( x, i );
                        foundTwo = true;
                        break;
                    }
                }
            }

            // Do sanity checks
            if ( found && foundTwo ) {
                BoxSpatial filler = new BoxSpatial() { X1 = p1.X, X2 = p2.X + 1, Y1 = p1.Y, Y2 = p2.Y };
                PlaceRoom( (Location)placedRooms.First().Hierarchy.Parent, fillerTemplate, (int)filler.X, (int)filler.Y, (int)filler.Width, (int)filler.Length, placedRooms );

                Grow( placedRooms, placedRooms.Last(), BoxSpatial.Directions.WEST );
            }
        }

        return false;
    }

    /// <summary>
    /// Extends toGrow one cell at a time in dir, for at most 50 steps. It stops as soon as an
    /// adjacent partition lies on that side, or when the enclosed-side count departs from
    /// reqAdjacencies. North and east keep the step that changed the count. South and west undo it,
    /// unless the count became 4.
    /// </summary>
    private static void Grow(List<Partition> partition, Partition toGrow, BoxSpatial.Directions dir, int reqAdjacencies = 3 )
    {
        if ( dir == BoxSpatial.Directions.NORTH )
        {
            int sanity = 50;
            while ( sanity > 0 )
            {
                sanity--;
                // Stops when any adjacent partition starts at or above the current top edge.
                if ( partition.Any( p => p != toGrow && p.Spatial.AdjacentTo( toGrow.Spatial ) &&
                                         p.Spatial.Y1 >= toGrow.Spatial.Y2 ) )
                    break;

                toGrow.Spatial.Length += 1;

                if ( BoxSpatial.EnclosedSides( toGrow.Spatial, partition.Select( p => p.Spatial ), false ) != reqAdjacencies )
                    break;
            }

            // Running out of steps is only logged.
            if ( sanity == 0 ) {
                Debugging.Log( "BLEW SANITY CHECK" );
            }

            return;
        }
        else if ( dir == BoxSpatial.Directions.SOUTH )
        {
            int sanity = 50;
            while ( sanity > 0 )
            {
                sanity--;
                if ( partition.Any( p => p != toGrow && p.Spatial.AdjacentTo( toGrow.Spatial ) &&
                                         p.Spatial.Y2 <= toGrow.Spatial.Y1 ) )
                    break;

                toGrow.Spatial.Length += 1;
                // Growing south lengthens the box and moves Y down by one in the same step, so the
                // top edge stays fixed.
                toGrow.Spatial.Y -= 1;

                int enclosed = BoxSpatial.EnclosedSides( toGrow.Spatial, partition.Select( p => p.Spatial ), false ) ;

                if ( enclosed != reqAdjacencies && enclosed != 4 ) {
                    toGrow.Spatial.Length -= 1;
                    toGrow.Spatial.Y += 1;
                    break;
                }
            }

            if ( sanity == 0 ) {
                Debugging.Log( "BLEW SANITY CHECK" );
            }

            return;
        }
        else if ( dir == BoxSpatial.Directions.EAST )
        {
            int sanity = 50;
            while ( sanity > 0 )
            {
                sanity--;
                if ( partition.Any( p => p != toGrow && p.Spatial.AdjacentTo( toGrow.Spatial ) &&
                                         p.Spatial.X1 >= toGrow.Spatial.X2 ) ) break;

                toGrow.Spatial.Width += 1;

                if ( BoxSpatial.EnclosedSides( toGrow.Spatial, partition.Select( p => p.Spatial ), true ) != reqAdjacencies )
                    break;
            }

            if ( sanity == 0 ) {
                Debugging.Log( "BLEW SANITY CHECK" );
            }

            return;
        }
        else if ( dir == BoxSpatial.Directions.WEST ) {
            int sanity = 50;
            while ( sanity > 0 ) {
                sanity--;
                if ( partition.Any( p => p != toGrow && p.Spatial.AdjacentTo( toGrow.Spatial ) &&
                                         p.Spatial.X2 <= toGrow.Spatial.X1 ) )
                    break;

                toGrow.Spatial.Width += 1;
                // Growing west widens the box and moves X left by one in the same step, so the
                // right edge stays fixed.
                toGrow.Spatial.X -= 1;

                int enclosed = BoxSpatial.EnclosedSides( toGrow.Spatial, partition.Select( p => p.Spatial ), true );

                if ( enclosed != reqAdjacencies && enclosed != 4 ) {
                    toGrow.Spatial.Width -= 1;
                    toGrow.Spatial.X += 1;
                    break;
                }
            }

            if ( sanity == 0 ) {
                Debugging.Log( "BLEW SANITY CHECK" );
            }

            return;
        }
    }


    public enum Orientations
    {
        HORIZONTAL,
        VERTICAL
    }

    /// <summary>
    /// Moves the hallway's far end to the farthest edge of its adjacent non-corridor partitions.
    /// The horizontal case needs at least one such neighbour, because Max throws on an empty
    /// sequence. The vertical cases check first and only log if none is found.
    /// </summary>
    private static void TrimHallway(Partition hallway, List<Partition> register )
    {
        Orientations orientation = GetDirection( hallway );

        // This is a lazy query, so each use below re-enumerates the register against the hallway's
        // current bounds.
        IEnumerable<Partition> adjacent = register
            .Where( p => p != hallway && !p.IsCorridor && hallway.Spatial.AdjacentTo( p.Spatial ) );

        switch ( orientation )
        {
            case Orientations.HORIZONTAL:
                hallway.Spatial.X2 =  adjacent.Max( adj => adj.Spatial.X2 );
                break;
            case Orientations.VERTICAL:
                // A non-negative Y keeps the bottom and moves the top (Y2); a negative Y keeps the
                // top and moves the bottom (Y1).
                if ( hallway.Spatial.Y >= 0 ) {
                    if ( adjacent.Any() ) {
                        hallway.Spatial.Y2 = adjacent.Max( a => a.Spatial.Y2 );
                    }
                    else {
                        Debugging.Log( $"Couldn't find y>=0 adjacents: {hallway.Spatial} at loc {hallway.Hierarchy.Parent.Spatial}" );
                    }
                }
                else {
                    if (adjacent.Any()) {
                        hallway.Spatial.Y1 = adjacent.Min( a => a.Spatial.Y1 );
                    }
                    else {
                        Debugging.Log( $"Couldn't find y<0 adjacents: {hallway.Spatial} at loc {hallway.Hierarchy.Parent.Spatial}" );
                    }
                }

                break;
        }
    }

    private static bool IsOverlap( Partition room, List<Partition> placed)
    {
        // The reference check skips the room itself, so this works on a room that is already in
        // the register.
        return placed.Any( p => p != room && ( p.Spatial.IntersectsWith( room.Spatial ) || p.Spatial.Inside( room.Spatial )) );
    }
    
    private static Orientations GetDirection( PlaceData place )
    {
        // Only strictly wider boxes count as horizontal; squares such as 1x1 are reported as
        // vertical.
        if ( place.Spatial.Width > place.Spatial.Length )
            return Orientations.HORIZONTAL;
        else
            return Orientations.VERTICAL;
    }


    /// <summary>
    /// Shifts every partition so the layout's minimum corner lands at (xPadding, yPadding), and
    /// marks every integer cell in the padded bounds as free or taken. It then repeatedly takes the
    /// free cell with the lowest x (then lowest y) and grows a rectangle from it. The width is the
    /// free run along x, and the length is the number of rows that stay free across that width.
    /// Each rectangle becomes an outdoor partition, up to 20 of them.
    /// </summary>
    public static void GenerateOutdoorSpaces( PartitionTemplate outdoorTemplate, List<Partition> placedRooms, int xPadding, int yPadding ) {
        // As with all this code it is likely to produce walls that are invalid (in one block rooms and such)
        // but the task here is to just generate this during phase two, this is mostly to test blocking out the area.


        // This will alter the arrangement of the rooms so the initial ones can "share" sides with the outdoor space
        float minX = placedRooms.Min( r => r.Spatial.X1 );
        float minY = placedRooms.Min( r => r.Spatial.Y1 );

        float totalHorizontalPadding = 0;
        foreach ( var room in placedRooms ) {
            // With minX = -6 and xPadding = 5, X grows by 11, so the leftmost edge ends up at 5.
            room.Spatial.X -= minX - xPadding;
            room.Spatial.Y -= minY - yPadding;
            totalHorizontalPadding += room.Spatial.Width * room.Spatial.Length;
        }

        // maxX is the last cell index, inclusive: a largest X2 of 20 with padding 5 gives cells
        // 0..24, which leaves 5 free columns to the right.
        float maxX = placedRooms.Max( r => r.Spatial.X2 ) + xPadding - 1;
        float maxY = placedRooms.Max( r => r.Spatial.Y2 ) + yPadding - 1;

        // Padding + one wall should be added
        Vector2[,] points = new Vector2[(int)maxX + 1, (int)maxY + 1];

        HashSet<Vector2> points2 = new HashSet<Vector2>();

        for ( int x = 0; x <= maxX; x++ ) {
            for ( int y = 0; y <= maxY; y++ ) {
                var vec = new Vector2( x, y );
                points[x, y] = vec;
                points2.Add( vec );
            }
        }

        foreach ( Partition c in placedRooms ) {
            BlockFreePoints( points2, c.Spatial );
        }

        Vector2 point = Vector2.zero;
        // The bool result is ignored here; with no free cells the start point stays at zero.
        GetOutdoorStartPoint( points2, placedRooms, out point );

        // ideally there is only 1
        int sanity = 20;
        while ( sanity > 0 ) {
            sanity--;
            
            int x = (int)point.x;
            int y = (int)point.y;

            int width = 0;
            int length = 0;

            // X
            for ( int i = x; i <= maxX; i++ ) {
                Vector2 nextPoint = points[i, y];
                // placedRooms also holds outdoor partitions added in earlier passes, so new
                // rectangles stop at them too.
                if ( placedRooms.Any( r => r.Spatial.PointInside( (Point)nextPoint ) ) )
                    break;

                width = i - x + 1;
            }

            // Y
            for ( int i = y; i <= maxY; i++ ) {
                bool hit = true;
                // A row counts only if every cell across the already-fixed width is free.
                for ( int k = x; k < x + width; k++ ) {
                    // if overlap
                    Vector2 nextPoint = points[k, i];
                    if ( placedRooms.Any( r => r.Spatial.PointInside( (Point)nextPoint ) ) ) {
                        hit = false;
                        break;
                    }
                }

                if ( !hit )
                    break;

                length = i - y + 1;
            }

            // I can safely assume the points are valid, space is free
            // add node
            if ( width * length != 0 ) {
                Partition outdoor = new Partition( outdoorTemplate, (Location)placedRooms.First().Hierarchy.Parent,
                    new Vector3( x, y, 0 ) ) {
                    Spatial = { Width = width, Length = length, Height = 1 }
                };

                placedRooms.Add( outdoor );

                BlockFreePoints( points2, outdoor.Spatial );
            }

            // Stops when no free cells remain or when the 20-pass budget runs out.
            if ( !points2.Any() || !GetOutdoorStartPoint( points2, placedRooms, out point ) )
                break;
        }
    }


    private static void BlockFreePoints( HashSet<Vector2> points, BoxSpatial spatial ) {
        // Clears the half-open cell range X1 <= x < X2, Y1 <= y < Y2, with X1 and Y1 truncated to
        // int.
        for ( int x = (int)spatial.X1; x < spatial.X2; x++ ) {
            for ( int y = (int)spatial.Y1; y < spatial.Y2; y++ ) {
                points.Remove( new Vector2( x, y ) );
            }
        }
    }

    private static bool GetOutdoorStartPoint( HashSet<Vector2> points, IEnumerable<Partition> roomsToCheck, out Vector2 outVector ) {
        // Returns false only when no cells are free; otherwise it picks the cell with the smallest
        // x, then the smallest y, and the single-cell case gives the same result.
        switch ( points.Count ) {
            case 0:
                outVector = Vector2.zero;
                return false;
            case 1:
                outVector = points.First();
                return true;
            default:
                outVector = points.OrderBy(p => p.x).ThenBy(p => p.y).First();
                return true;
        }
    }
}
