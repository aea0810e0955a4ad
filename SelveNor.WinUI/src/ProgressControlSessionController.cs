/*
 * Pairs a SessionInfo with the progress window's skin handler so that session options and their
 * on-screen controls change together. Setting ZipFiles writes the session value and the skin's
 * ZipFile selection. Setting HideClosePanel stores the flag and shows or hides the skin's close
 * panel.
 */
using System;
using System.ComponentModel;
using SelveNor.WCF;
using SelveNor.WinUI.Skins;
using SelveNor.WinUI.Skins.Controls;
namespace SelveNor
{
    public class ProgressControlSessionController
    {
        private SessionInfo _sessionInfo;
        private readonly IProgressWindowHandler _skinHandler;

        private bool hideClosePanel;

        public SessionInfo SessionInfo
        {
            get { return _sessionInfo; }
        } 
        public Guid SessionId
        {
            get { return _sessionInfo.SessionId; }
        }

        public ProgressControlSessionController(SessionInfo sessionInfo, IProgressWindowHandler skinHandler)
        {
            _sessionInfo = sessionInfo;
            _skinHandler = skinHandler;
        }

        public IProgressWindowHandler SkinHandler
        {
            get { return _skinHandler; }
        }
    
        public bool ZipFiles
        {
            // A null ZipFiles in the session reads as false.
            get { return _sessionInfo.ZipFiles.GetValueOrDefault(); }
            set
            {
                _sessionInfo.ZipFiles = value;
                _skinHandler.Skin.ZipFile.Selected = value;
            }
        }

        [DefaultValue(false)]
        public bool HideClosePanel
        {
            get
            {
                if (hideClosePanel)
                    return true;

                // Ribbon interfaces report the panel as hidden even when the stored flag is false,
                // though the setter does not consult this.
                if (ProgressControlHandler.IsRibbonInterface)
                    return true;

                return false;
            }
            set
            {
                hideClosePanel = value;

                var skin = _skinHandler.Skin;
                // A skin without a close panel only keeps the stored flag.
                if (skin.ClosePanel != null)
                    skin.ClosePanel.SetVisible( ! value);
            }
        }
    }
}
