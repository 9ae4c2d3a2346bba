/*
 * Holds the chart's clusters, display options and the list of selectable contents, and sets them
 * up in the scene. Init must run after the clusters are filled: it binds the scene, makes sure a
 * directional light sits under the chart, turns each point's sub-type indices into names,
 * initializes the clusters and parents them to the chart, then selects the first cluster.
 * InitContent then builds the Content menu from the clusters, their slot pages and their
 * sub-types. ClusterIndex is the shared cursor read by GetCurrentCluster and GetCurrentStands, and
 * -1 means no cluster is selected.
 */
using System;
using System.Collections.Generic;
using IVE_Settings;
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// This class contains all the settings parsed through the xml file chart.xml
    /// </summary>
    [Serializable]
    public class ChartData
    {
        /// <summary>
        /// Set by Init and reset to null by Clear; Init dereferences it, so the scene passed there
        /// must not be null.
        /// </summary>
        public Scene Scene { get; protected set; }
        
        public Option Option = new Option();
        
        /// <summary>
        /// Contains all the clusters defined in the tables
        /// </summary>
        public List<Cluster> Cluster = new List<Cluster>();
        /// <summary>
        /// Position in Cluster of the selected cluster, or -1 when none; Init sets it to 0 when at
        /// least one cluster exists.
        /// </summary>
        public int ClusterIndex { get; protected set; } = -1;
        
        public List<Content> Content = new List<Content>();
        
        /// <summary>
        /// The selected entry; InitContent resets it to the first built entry or to a fallback.
        /// </summary>
        public Content CurrentContent = new Content();

        public ChartData() { }

        /// <summary>
        /// Each cluster clears its own data before the list is emptied, then the index and options
        /// return to their initial state; CurrentContent is left as it is.
        /// </summary>
        public void Clear()
        {
            foreach (Cluster cl in Cluster)
            {
                cl.Clear();
            }
            Scene = null;
            Cluster.Clear();
            ClusterIndex = -1;
            Content.Clear();
            Option = new Option();
        }
        
        public void Init(Scene scene)
        {
            Scene = scene;
            
            // An existing child named ChartLight is reused, so repeated Init calls do not add more
            // lights; otherwise one is created and parented to the chart.
            Transform lightTransform = Scene.Chart.transform.Find("ChartLight");
            if(lightTransform == null)
            {
                GameObject param = new GameObject("ChartLight");
                UnityEngine.Light l = param.AddComponent<UnityEngine.Light>();
                l.type = UnityEngine.LightType.Directional;
                // The light only reaches objects on the BelneTec layer.
                l.cullingMask = 1 << LayerMask.NameToLayer("BelneTec");
                
                lightTransform = param.transform;
                lightTransform.SetParent(Scene.Chart.transform);
            }
            
            Option.Light.Init(lightTransform);
            
            foreach (Cluster cl in Cluster)
            {
                foreach (StandPoint p in cl.Point)
                {
                    // For points with a sub-type, the stored indices are turned into the target
                    // cluster's name and point title line.
                    if (p.SubType.Is())
                    {
                        // Only the upper bound of clusterIndex is checked. An out-of-range value
                        // is reported and ends the loop over this cluster's remaining points, but
                        // the cluster is still initialized below.
                        if(p.SubType.clusterIndex >= Cluster.Count)
                        {
                            Engine.Message($"SubType.clusterIndex ({p.SubType.clusterIndex}) fuori dal range Cluster.Count ({Cluster.Count})");
                            break;
                        }
                        p.SubType.cluster = Cluster[p.SubType.clusterIndex].Name;
                        p.SubType.point = Cluster[p.SubType.clusterIndex].Point[p.SubType.pointIndex].TitleLine;
                    }
                }
                
                cl.Init();

                // Set Cluster's parent to the Chart's transform
                if(cl.Go)
                {
                    cl.Go.transform.SetParent(Scene.Chart.transform);
                }
            }

            ClusterIndex = Cluster.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Create Content class with the list of all Cluster and its SubType of Point
        /// </summary>
        public void InitContent()
        {
            // The list is rebuilt from scratch, so a second call does not duplicate entries.
            // Entries are appended in three passes: one per cluster, then slot pages for clusters
            // larger than SlotNumber, then one per sub-type followed by its own pages.
            Content.Clear();
            
            foreach (Cluster cl in Cluster)
            {
                Content.Add(new Content(cl.Name));
            }
            
            if(Option.SlotNumber > 0)
            {
                foreach (Cluster cl in Cluster)
                {
                    // Example: 7 stands with SlotNumber 3 give pages "Name da 1 a 3", "Name da 4 a
                    // 6" and "Name da 7 a 7", with the last upper bound clamped to the stand
                    // count. A cluster with at most SlotNumber stands gets no pages.
                    if (cl.Stands.Count > Option.SlotNumber && Option.SlotNumber > 0)
                    {
                        int counter = 0;
                        while (counter < cl.Stands.Count)
                        {
                            int upper = counter + Option.SlotNumber;
                            if (upper > cl.Stands.Count)
                            {
                                upper = cl.Stands.Count;
                            }
                            
                            Content.Add(new Content(cl.Name + " da " + (counter + 1) + " a " + upper, true));
                            
                            counter += Option.SlotNumber;
                        }
                    }
                }
            }
            
            foreach (Cluster cl in Cluster)
            {
                foreach (SubType subType in cl.ListOfSubType)
                {
                    Content.Add(new Content(cl.Name + " " + subType.point, false, true, subType));
                    // Pages for a sub-type count only the stands returned for it, using the same
                    // paging as above.
                    List<InfoStand> stands = cl.SubType(subType);
                    if (Option.SlotNumber > 0 && stands.Count > Option.SlotNumber && Option.SlotNumber > 0)
                    {
                        int counter = 0;
                        while (counter < stands.Count)
                        {
                            int upper = counter + Option.SlotNumber;
                            if (upper > stands.Count)
                            {
                                upper = stands.Count;
                            }
                            
                            Content.Add(new Content(cl.Name + " " + subType.point + " da " + (counter + 1) + " a " + upper, true,
                                true, subType));
                            
                            counter += Option.SlotNumber;
                        }
                    }
                }
            }
            
            // With no entries, the first carousel id is used, and with no carousels either, the
            // placeholder "None", so CurrentContent is never null after this.
            if (Content.Count > 0)
            {
                CurrentContent = Content[0];
            }
            else if(Option.Carousels.Count > 0)
            {
                CurrentContent = new Content(Option.Carousels[0]);
            }
            else
            {
                CurrentContent = new Content("None");
            }
        }
        
        /// <summary>
        /// Disable all cluster and all carousels
        /// </summary>
        public void DisableAll()
        {
            foreach (Cluster cl in Cluster)
            {
                cl.EnableAll(false);
            }

            // Carousels are looked up by scene id and carousel id; one that is not found is
            // skipped by the null-conditional.
            foreach (string id in Option.Carousels)
            {
                IVE_Main.manager.GetCarouselById(Scene.id, id)?.go.SetActive(false);
            }
        }

        /// <summary>
        /// Test if the index is within the range Cluster.Count
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool IsClusterIndex(int index)
        {
            if (index < 0 || index >= Cluster.Count)
            {
                return false;
            }
            
            return true;
        }
        
        public void SetClusterIndex(int index)
        {
            // Only the upper bound is checked. Too-large values leave the selection unchanged,
            // while a negative index is stored and makes GetCurrentCluster return null.
            if(index >= Cluster.Count)
            {
                return;
            }
            
            ClusterIndex = index;
        }
        
        public int ClusterIndexFromName(string name)
        {
            // Returns -1 when no cluster has that name; with duplicate names the first match wins.
            return Cluster.FindIndex(x => x.Name == name);
        }
        
        public Cluster GetClusterFromName(string name)
        {
            return Cluster.Find(x => x.Name == name);
        }

        public Cluster GetCurrentCluster()
        {
            if(ClusterIndex < 0)
            {
                return null;
            }
            
            return Cluster[ClusterIndex];
        }
        
        public Cluster GetClusterFromGameObject(GameObject go)
        {
            return Cluster.Find(x => x.Go == go);
        }

        /// <summary>
        /// Returns the cluster's own list, so changes made by the caller reach the cluster; with no
        /// selection a new empty list is returned.
        /// </summary>
        public List<InfoStand> GetCurrentStands()
        {
            if(ClusterIndex < 0)
            {
                return new List<InfoStand>();
            }
            return Cluster[ClusterIndex].Stands;
        }

        /// <summary>
        /// only if Cluster.Type == DataSetType.InfoStand
        /// </summary>
        /// <returns></returns>
        public List<Cluster> GetInfostandCluster()
        {
            List<Cluster> clusters = new List<Cluster>();
            
            foreach (Cluster cl in Cluster)
            {
                if (cl.Type == DataSetType.InfoStand)
                    clusters.Add(cl);
            }

            return clusters;
        }

        //Apply the vertical rotation to all clusters
        public void Rotate()
        {
            // Only the Y of each cluster's Rotation is applied, so any X or Z tilt is reset to
            // zero.
            foreach (Cluster cl in Cluster)
                cl.Go.transform.rotation = Quaternion.Euler(0, cl.Rotation.y, 0);
        }
    }
}
