using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Geoglyph.Notification;
using Geoglyph.Network;
using Geoglyph.Location;
using Geoglyph.Django;
using Geoglyph.Fow;
using Geoglyph.Framework.Path;
using Geoglyph.Framework;
using Geoglyph.AStar;

namespace Geoglyph.Game
{
   /// <summary>
   /// PathFinder is required because spawn points and every enemy path are computed by it on the
   /// server.
   /// </summary>
   [RequireComponent(typeof(PathFinder))]
   public class Map : NetworkBehaviour
   {
      [Header("Spawn Points")]
      public int spawnPointCount;
      public GameObject spawnPointPrefab;

      [Header("Path Settings")]
      [Range(0.1f, 1f)] public float tension = 0.5f;
      [Range(0.1f, 2f)] public float thickness = 0.5f;
      [Range(20, 200)] public int resolution = 50;
      public Material pathMaterial;

      [Header("Buildings")]
      public Material buildingMaterial;

      [Header("Streets")]
      [Range(0.5f, 3f)] public float smallStreetsWidth = 1.5f;
      public Material smallStreetsMaterial;
      [Space(10)]
      [Range(0.5f, 3f)] public float largeStreetsWidth =  1.8f;
      public Material largeStreetsMaterial;
      [Space(10)]
      [Range(0.5f, 3f)] public float pedestrianStreetsWidth = 1f;
      public Material pedestrianStreetsMaterial;
      [Space(10)]
      [Range(0.5f, 3f)] public float unknownStreetsWidth = 2f;
      public Material unknownStreetsMaterial;

      [Header("Fog of War")]
      public MeshRenderer fogPlane;

      private GameObject _buildings;
      private GameObject _streets;
      private Dictionary<StreetType, Pair<float, Material>> _renderSettings;
      private LocationData _center; //Center of the map
      private RegionData _regionData; //Data loaded from the API
      private bool _mapLoaded; //True when map has been fully loaded, or its region data failed to load
      private bool _pathsCreated; //True when paths have been created
      private List<Vector3> _spawnPoints; //Path spawn points
      private List<List<Vector3>> _pathData; //Data for the path, in the form of a list of waypoints


      #region unet functions
      [Server]
      public override void OnStartServer()
      {
         LoadRegion();
      }

      [Client]
      public override void OnStartClient()
      {
         // A host runs both OnStartServer and OnStartClient, so this check keeps the region from
         // being loaded twice.
         if (!isServer)
            LoadRegion();

         RegisterPathSyncHandler();
         StartCoroutine(SyncPath());
      }

      /// <summary>
      /// Synchronize this client's path data via the local player object.
      /// </summary>
      [Client]
      private IEnumerator SyncPath()
      {
         Player localPlayer = GameManager.Instance.LocalPlayer;

         // The local player may not exist yet when the client starts, so this polls once per frame
         // with no time limit before requesting the paths.
         while (localPlayer == null)
         {
            localPlayer = GameManager.Instance.LocalPlayer;
            yield return new WaitForEndOfFrame();
         }

         localPlayer.CmdRequestPathsSync();
      }

      /// <summary>
      /// Waits for the map to be loaded, before syncing paths to client.
      /// </summary>
      [Server]
      public IEnumerator DelayedSyncPaths(GameObject localPlayer)
      {
         // _mapLoaded is also set when region loading fails, so this wait ends in both cases.
         while (!_mapLoaded)
         {
            yield return null;
         }

         SyncPaths(localPlayer);
      }

      /// <summary>
      /// Set up the paths to sync to for this client.
      /// </summary>
      /// <param name="localPlayer">An available client, to sync the data through</param>
      [Server]
      private void SyncPaths(GameObject localPlayer)
      {
         // Spawn points and paths are built once, on the first client's request. Later requests
         // only resend the stored _pathData.
         if (!_pathsCreated)
         {
            //Create spawn points
            GameParameters gameParameters = GameManager.Instance.gameParameters;
            float range = gameParameters.sessionRange;

            if (_spawnPoints == null || _pathData == null)
            {
               PathFinder pathFinder = GetComponent<PathFinder>();

               // One source per two players, plus one. For example, 1 player gives 1, 4 players
               // give 3 and 5 players give 3.
               int sources = NetworkManager.singleton.numPlayers / 2 + 1;
               _spawnPoints = GetSpawnPoints(sources, range);

               // With no spawn points the game continues, with no paths and totalEmasToSpawn at 0.
               if (_spawnPoints.Count == 0)
                  NotificationSystem.Send(NotificationSystem.Type.NoPathsFound);

               _pathData = new List<List<Vector3>>();
               foreach (Vector3 spawnPoint in _spawnPoints)
               {
                  List<Vector3> path = pathFinder.FindPath(spawnPoint, Vector3.zero);
                  // Snaps the final waypoint exactly onto the map centre so every path ends at the
                  // same point. Sources were kept only where FindPath returned a path.
                  path[path.Count - 1] = Vector3.zero;

                  _pathData.Add(path);
               }
            }

            //Instantiate spawn point prefabs
            GameObject spawnPoints = new GameObject("EnemySpawnPoints");
            spawnPoints.transform.SetParent(transform);

            int enemiesToSpawn = 0;
            for (int i = 0; i < _spawnPoints.Count; ++i)
            {
               //Spawn & network spawn spawn-point prefab
               GameObject spawnPointObj = Instantiate(spawnPointPrefab, _spawnPoints[i], Quaternion.identity);
               spawnPointObj.transform.SetParent(spawnPoints.transform, true);
               NetworkServer.Spawn(spawnPointObj);

               //Setup spawn point component
               SpawnPoint spawnPoint = spawnPointObj.GetComponent<SpawnPoint>();
               // This server-side Path uses fixed settings, independent of the inspector
               // thickness, tension and resolution used for the client visuals.
               spawnPoint.SetPath(new Path(_pathData[i].ToArray(), 0.1f, 0.5f, 20));
               spawnPoint.Setup(
                  gameParameters.emasPerSpawn,
                  gameParameters.emaSpawnTime,
                  gameParameters.emaSpeed);

               // The total is spawn points × emasPerSpawn. For example, 3 points × 10 gives 30.
               enemiesToSpawn += gameParameters.emasPerSpawn;
            }

            //Update gamestats
            GameStats newStats = GameManager.Instance.gameStats;
            newStats.totalEmasToSpawn = enemiesToSpawn;
            GameManager.Instance.SyncStats(newStats);

            _pathsCreated = true;
         }

         //Sync path data to the client
         var message = new SyncPathsMessage()
         {
            paths = _pathData
         };

         // Only the requesting player's client receives the paths. Every other client must make
         // its own request.
         NetworkServer.SendToClientOfPlayer(localPlayer, (short)MSG_TYPE.PathsSync, message);

         //Telling gamemanager we've sent and processed the pathdata
         GameManager.Instance.InitializedPlayerMap();
      }

      /// <summary>
      /// Finds a list of points to spawn paths from
      /// </summary>
      /// <param name="sourceCount">amount of spawn points that needs to be found</param>
      /// <param name="radius">area where spawn points can be found</param>
      /// <returns>a list of vectors</returns>
      private List<Vector3> GetSpawnPoints(int sourceCount, float radius)
      {
         var spawnPoints = new List<Vector3>();

         PathFinder pathFinder = GetComponent<PathFinder>();
         var possibleSources = pathFinder.GetCellsInRadius(radius);

         // Candidates are taken from the end of the list. Each unreachable cell raises sourceCount
         // by one, so the search continues until sourceCount reachable cells are found or the
         // candidates run out. For example, with 2 wanted and the last cell unreachable, the next
         // two cells back are tried.
         for (int i = 1; i <= sourceCount; ++i)
         {
            if (i > possibleSources.Count)
               break;

            Cell source = possibleSources[possibleSources.Count - i];
            if (pathFinder.FindPath(source.WorldPosition, Vector3.zero) != null)
               spawnPoints.Add(source.WorldPosition);
            else
               ++sourceCount;
         }

         return spawnPoints;
      }

      /// <summary>
      /// Register the handler for receiving path-sync messages.
      /// </summary>
      [Client]
      private void RegisterPathSyncHandler()
      {
         GeoglyphLobbyManager lobbyManager = GeoglyphLobbyManager.Instance;
         // Without a lobby client no handler is registered, and path messages from the server go
         // unhandled.
         if (lobbyManager != null && lobbyManager.client != null)
         {
            lobbyManager.client.RegisterHandler((short)MSG_TYPE.PathsSync, OnPathsSynced);
         }
      }
      #endregion

      #region resource funcs
      /// <summary>
      /// Prepare resources for loading the map, and load the map from data.
      /// </summary>
      private void LoadRegion()
      {
         _buildings = new GameObject("Buildings");
         _buildings.transform.SetParent(transform);
         // Buildings sit on the "Obstacles" layer. Their combined collider is added to this object
         // later.
         _buildings.layer = LayerMask.NameToLayer("Obstacles");

         _streets = new GameObject("Streets");
         _streets.transform.SetParent(transform);

         // Street width and material per type. CreateStreets looks these up by casting an array
         // index to StreetType.
         _renderSettings = new Dictionary<StreetType, Pair<float, Material>>
         {
            { StreetType.Small, new Pair<float, Material>(smallStreetsWidth, smallStreetsMaterial) },
            { StreetType.Large, new Pair<float, Material>(largeStreetsWidth, largeStreetsMaterial) },
            { StreetType.Pedestrian, new Pair<float, Material>(pedestrianStreetsWidth, pedestrianStreetsMaterial) },
            { StreetType.Unknown, new Pair<float, Material>(unknownStreetsWidth, unknownStreetsMaterial) }
         };

         GameManager manager = GameManager.Instance;
         // Without a GameManager no region is requested, so _mapLoaded stays false.
         if (manager)
         {
            float longitude = manager.gameParameters.sessionCenterLongitude;
            float latitude = manager.gameParameters.sessionCenterLatitude;

            _center = new LocationData(longitude, latitude);
            DjangoService.LoadRegionData(_center, OnRegionDataLoaded);
         }
      }
      #endregion

      #region event handlers
      /// <summary>
      /// Calls when the server sends 'path sync' messages.
      /// </summary>
      /// <param name="netMsg">The network-message sent by the server</param>
      private void OnPathsSynced(NetworkMessage netMsg)
      {
         var message = netMsg.ReadMessage<SyncPathsMessage>();

         // Each sync message creates a new "Paths" object, so repeated messages add further
         // copies.
         GameObject paths = new GameObject("Paths");
         paths.transform.SetParent(transform, true);

         foreach (List<Vector3> waypoints in message.paths)
            CreatePath(waypoints, paths.transform);
      }

      /// <summary>
      /// Creates a visual path from a list of waypoint vectors
      /// </summary>
      /// <param name="waypoints">A list of vectors, primarily received from the server</param>
      private void CreatePath(List<Vector3> waypoints, Transform parent)
      {
         Path path = new Path(waypoints.ToArray(), thickness, tension, resolution);

         GameObject pathObject = new GameObject("Path");
         pathObject.transform.SetParent(parent, true);
         pathObject.AddComponent<MeshFilter>().mesh = path.Mesh;
         MeshRenderer renderer = pathObject.AddComponent<MeshRenderer>();
         renderer.material = pathMaterial;
         // -1 is below the streets (0–3) and the buildings (4), so the path draws under them.
         renderer.sortingOrder = -1;

         PathFow pathFow = pathObject.AddComponent<PathFow>();
         pathFow.fowPlane = fogPlane;
      }
      #endregion

      /// <summary>
      /// Event is called when the map data has been successfully loaded
      /// </summary>
      private void OnRegionDataLoaded(bool succes, RegionData data)
      {
         if(!succes)
         {
            Debug.Log("Failed loading region data.");
            // Marked as loaded even on failure so that waiting path syncs can proceed without
            // region data.
            _mapLoaded = true;
            return;
         }

         _regionData = data;
         // CreateBuildings sets _mapLoaded. CreateStreets runs in the same call, so a waiting
         // coroutine resumes only after both are done.
         CreateBuildings();
         CreateStreets();
      }

      /// <summary>
      /// Creates a single combined mesh for all the buildings.
      /// </summary>
      private void CreateBuildings()
      {
         //Create base transform for geo calculations from
         Vector2 anchorPos = new Vector2(_center.longitude, _center.latitude);

         //Create building meshes
         var combineArray = new List<CombineInstance>();
         foreach (var v in _regionData.Buildings)
         {
            IMeshObject building = new Building(_buildings.transform).Create(v, anchorPos);

            CombineInstance temp = new CombineInstance();
            temp.mesh = building.Mesh;

            combineArray.Add(temp);
         }

         //Create and save mesh
         Mesh combinedMesh = new Mesh();
         // useMatrices is false because no CombineInstance transform is set. Vertices are kept in
         // the coordinates each building mesh already has.
         combinedMesh.CombineMeshes(combineArray.ToArray(), true, false);

         _buildings.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
         MeshRenderer renderer = _buildings.AddComponent<MeshRenderer>();
         // The rendered mesh is reused as the collider, so buildings block along exactly their
         // visible shape.
         _buildings.AddComponent<MeshCollider>().sharedMesh = combinedMesh;
         renderer.material = buildingMaterial;
         renderer.sortingOrder = 4;

         _mapLoaded = true;
      }

      /// <summary>
      /// Creates individual meshes for different types of streets
      /// See: https://wiki.openstreetmap.org/wiki/Map_Features#Highway
      /// </summary>
      private void CreateStreets()
      {
         //Create base transform for geo calculations from
         Vector2 anchorPos = new Vector2(_center.longitude, _center.latitude);

         //Divide street types
         List<List<Vector2>>[] streetPartArrays = new List<List<Vector2>>[4];
         List<List<Vector2>> smallStreetParts = new List<List<Vector2>>();
         List<List<Vector2>> largeStreetParts = new List<List<Vector2>>();
         List<List<Vector2>> pedestrianStreetParts = new List<List<Vector2>>();
         List<List<Vector2>> unknownStreetParts = new List<List<Vector2>>();

         for (int i = 0; i < _regionData.Streets.Count; ++i)
         {
            // StreetTypes is read in parallel with Streets, so both lists must have the same
            // length and order.
            StreetType type = _regionData.StreetTypes[i];
            switch (type)
            {
               case StreetType.Small:
                  smallStreetParts.Add(_regionData.Streets[i]);
                  break;
               case StreetType.Large:
                  largeStreetParts.Add(_regionData.Streets[i]);
                  break;
               case StreetType.Pedestrian:
                  pedestrianStreetParts.Add(_regionData.Streets[i]);
                  break;
               // Any type other than Small, Large or Pedestrian is drawn as unknown.
               default:
                  unknownStreetParts.Add(_regionData.Streets[i]);
                  break;
            }
         }

         // Slot i is read back as (StreetType)i for width, material and name, so each slot must
         // hold the parts of that enum value.
         streetPartArrays[0] = largeStreetParts;
         streetPartArrays[1] = smallStreetParts;
         streetPartArrays[2] = pedestrianStreetParts;
         streetPartArrays[3] = unknownStreetParts;

         for (int i = 0; i < streetPartArrays.Length; ++i)
         {
            //Create combined mesh per street type
            var combineArray = new List<CombineInstance>();
            for (int j = 0; j < streetPartArrays[i].Count; ++j)
            {
               IMeshObject street = new StreetPart(_streets.transform).Create(streetPartArrays[i][j], anchorPos, _renderSettings[(StreetType)i].First);

               CombineInstance temp = new CombineInstance();
               temp.mesh = street.Mesh;

               combineArray.Add(temp);
            }

            Mesh combinedMesh = new Mesh();
            // A type with no parts still gets an empty mesh and its own object.
            combinedMesh.CombineMeshes(combineArray.ToArray(), true, false);

            //Create and save mesh
            string meshName = ((StreetType)i).ToString();
            GameObject streetObj = new GameObject(meshName);
            streetObj.transform.SetParent(_streets.transform);
            streetObj.AddComponent<MeshFilter>().mesh = combinedMesh;
            streetObj.AddComponent<MeshCollider>().sharedMesh = combinedMesh;
            var renderer = streetObj.AddComponent<MeshRenderer>();
            renderer.material = _renderSettings[(StreetType)i].Second;
            // The order is 3 - i. Slot 0 draws on top at 3 and slot 3 at the bottom at 0, all
            // below the buildings.
            renderer.sortingOrder = streetPartArrays.Length - i - 1;
         }
      }
   }
}
