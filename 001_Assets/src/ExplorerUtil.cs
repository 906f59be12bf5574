using System;
using System.Diagnostics;
using UnityEngine;
using System.IO;
using System.ComponentModel;

public class ExplorerUtil : MonoBehaviour 
{
   /// <summary>
   /// The path is quoted for the open command. For a file, -R reveals it in Finder; a folder is
   /// opened directly.
   /// </summary>
   public static void OpenInMacFileBrowser( string path ) 
   {
      bool openInsidesOfFolder = false;

      // try mac
      string macPath = path.Replace( "\\", "/" ); // mac finder doesn't like backslashes

      if ( Directory.Exists( macPath ) ) // if path requested is a folder, automatically open insides of that folder
      {
         openInsidesOfFolder = true;
      }


      if ( !macPath.StartsWith( "\"" ) )
      {
         macPath = "\"" + macPath;
      }

      if ( !macPath.EndsWith( "\"" ) )
      {
         macPath = macPath + "\"";
      }

      string arguments = ( openInsidesOfFolder ? "" : "-R " ) + macPath;

      try 
      {
         // On a system without an open command this throws Win32Exception, which is swallowed.
         System.Diagnostics.Process.Start( "open", arguments );
      } 
      catch ( Win32Exception win32Exception ) 
      {
         // tried to open mac finder in windows
         // just silently skip error
         // we currently have no platform define for the current OS we are in, so we resort to this
         win32Exception.HelpLink = "";
      } 
   }

   public static void OpenInWinFileBrowser( string path ) 
   {
      bool openInsidesOfFolder = false;

      // try windows
      string winPath = path.Replace( "/", "\\" ); // windows explorer doesn't like forward slashes

      if ( Directory.Exists( winPath ) ) // if path requested is a folder, automatically open insides of that folder
      {
         openInsidesOfFolder = true;
      }

      try 
      {
         // /root opens the folder itself, while /select highlights the file in its parent folder.
         System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath );
      } 
      catch ( Win32Exception win32Exception ) 
      {
         // tried to open win explorer in mac
         // just silently skip error
         // we currently have no platform define for the current OS we are in, so we resort to this
         win32Exception.HelpLink = "";
      }
   }

   /// <summary>
   /// Both launchers are tried in turn because the platform is not checked; the one that does not
   /// apply fails silently.
   /// </summary>
   public static void OpenInFileBrowser( string path ) 
   {
      OpenInWinFileBrowser( path );
      OpenInMacFileBrowser( path );
   }
}
