/*
 * Models nodes of a display topology for WPF binding: CNode holds per-node display data (image,
 * font, loop visibility, index, bridge flag) and a tree of child nodes, and CBridgeNode adds
 * active and OS-aware flags. CBridgeNode sends every notifying setter, CNode's included, through
 * its overridden OnPropertyChanged to its own event, which its constructor subscribes to. On each
 * notification a node that is a CDisplayNode is added to or removed from
 * DPTopologyViewer.m_dpTopology.activeDisplays according to bDisplayActive.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GfxUI.Display
{
    public class RAD
    {
        public byte[] ucAddress;
        public byte ucTotalLinkCount;
    }

    public class CNode : INotifyPropertyChanged
    {
        public Visibility isLooped { get; set; }
        public int RADLinkCount { get; set; }

        public byte[] RADAddress { get; set; }
        private System.Windows.Media.ImageSource displayImageType;

        /// <summary>
        /// Defaults are a hidden loop indicator and Calibri at size 12; the font properties have
        /// plain setters, so later changes to them raise no notification.
        /// </summary>
        public CNode()
        {
            isLooped = Visibility.Collapsed;
            currentFontFamily = new FontFamily("Calibri");
            FontSizeLabel = 12.0;
        }

        public ImageSource ImageBridge
        {
            get
            {
                // Looked up on each get with a fixed key rather than stored in a field.
                return Resources.GfxImages.GetImageSource("Topology_Bridge");
            }
        }

        public ImageSource DisplayImageType
        {
            get { return displayImageType; }
            set
            {
                displayImageType = value;
                OnPropertyChanged("DisplayImageType");
            }
        }

        public int index { get; set; } //logical display index
        public int bridgeNumber { get; set; } // used as bridge number for styling corresponding CBridgeNode
        public FontFamily currentFontFamily { get; set; }
        public double FontSizeLabel { get; set; }

        private bool _isBridge = false;

        public bool isBridge
        {
            get { return _isBridge; }
            set { _isBridge = value;
                OnPropertyChanged("isBridge");
            }
        }



        private ObservableCollection<CNode> _childsections = new ObservableCollection<CNode>();

        public ObservableCollection<CNode> ChildSections
        {
            get { return _childsections; }
            // Raises no PropertyChanged; only changes inside the collection are announced, by
            // ObservableCollection's own events.
            set
            {
                _childsections = value;
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so CBridgeNode can redirect notifications to its hiding event; the null check
        /// skips raising when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
    public class CBridgeNode : CNode, INotifyPropertyChanged
    {
        private bool _bDisplayActive;
        private bool _osaware;


        public CBridgeNode()
        {
            // Inside CBridgeNode this names the hiding event, so ActiveStatusChanged runs on every
            // notification this node raises, whatever the property.
            this.PropertyChanged += ActiveStatusChanged;
        }

       public bool bDisplayActive
       {
           get {return _bDisplayActive;}
           set 
           { 
                 _bDisplayActive = value;
                 OnPropertyChanged("bDisplayActive");    
            }
       }

       public bool OSAware
       {
           get { return _osaware; }
           set
           {
               _osaware = value;
               OnPropertyChanged("bDisplayActive");
           }
       }


        #region INotifyPropertyChanged Members
          
        /// <summary>
        /// Hides CNode's event. Because this class lists INotifyPropertyChanged again, interface
        /// subscribers such as WPF bindings get this event; CNode's own setters (isBridge,
        /// DisplayImageType) reach it too, through the OnPropertyChanged override.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ignores e.PropertyName, so any notifying setter re-evaluates membership. Example:
        /// setting bDisplayActive to true on a CDisplayNode adds it, and setting it to false
        /// removes it only if some entry shares its index.
        /// </summary>
        private void ActiveStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Throws for a CBridgeNode that is not a CDisplayNode, which the catch below
                // swallows; a null sender casts to null and is skipped by the check.
                CDisplayNode displayNode = (CDisplayNode)sender;

                if (displayNode != null)
                { 
                     
                    if(this.bDisplayActive)
                    {
                        DPTopologyViewer.m_dpTopology.activeDisplays.Add(displayNode);
                    }
                    else                   
                    {
                        bool found = false;
                        // Matches on index, while the Remove call below passes the node itself.
                        foreach (CDisplayNode child in DPTopologyViewer.m_dpTopology.activeDisplays)
                        {
                            if (child.index == displayNode.index)
                            {
                                found = true;
                                break;
                            }                          
                        }

                        if (found && !this.bDisplayActive)
                        {
                            DPTopologyViewer.m_dpTopology.activeDisplays.Remove(displayNode);
                        }
                    }
                }
            }
            catch (InvalidCastException)
            {
                //Do nothing leave it as it is
            }
        }        
       /// <summary>
       /// Does not call the base method, so CNode's own event gets nothing from a CBridgeNode.
       /// </summary>
       protected override void OnPropertyChanged(string propertyName)
       {
           if (PropertyChanged != null)
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            
       }
 
   #endregion
    }
}
