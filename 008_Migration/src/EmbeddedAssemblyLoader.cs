/*
 * Supplies dependent assemblies that are stored as compressed manifest resources of the running
 * assembly. Initialize decodes a built-in table of name pairs. Pairs whose value starts with a
 * tilde are extracted to files beside the assembly, and the rest fill ResourceMap. It then
 * registers OnAssemblyResolve, which the runtime calls when normal probing cannot find an
 * assembly. The handler matches the request against ResourceMap, decompresses the matching
 * resource, loads it from memory or else from a temporary file, and caches it in LoadedAssemblies,
 * so Initialize must run before any such assembly is first needed.
 */
#pragma warning disable CA1416
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
namespace Migration {
  internal class EmbeddedAssemblyLoader {
    public EmbeddedAssemblyLoader() { }
    /// <summary>
    /// Cache of assemblies already loaded by the handler, and also the lock object that serialises
    /// concurrent resolve calls.
    /// </summary>
    private static readonly Hashtable LoadedAssemblies = new Hashtable();
    /// <summary>
    /// Maps comma-separated assembly-name parts to a resource-name suffix; filled once by
    /// Initialize and only read afterwards.
    /// </summary>
    private static readonly Hashtable ResourceMap = new Hashtable();
    internal static void Initialize() {
      string encoded="ﾻﾚﾜﾓﾞﾍﾞﾋﾖﾐﾑﾬﾐﾙﾋﾈﾞﾍﾚ\uFFD1ﾯﾐﾈﾚﾍﾬﾆﾑﾜﾯﾍﾐￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￌ\uFFD1ￌ\uFFD1ￍ\uFFC9ￍￊￎ\uFFD1ￎￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂﾑﾊﾓﾓﾟﾇﾆￊﾩﾼﾆￍﾮￍ\uFFC8ﾕﾾﾩﾕￎￊﾖﾰﾝ\uFFC8ￌﾈￂￂﾟﾻﾚﾜﾓﾞﾍﾞﾋﾖﾐﾑﾬﾐﾙﾋﾈﾞﾍﾚ\uFFD1ﾯﾐﾈﾚﾍﾬﾆﾑﾜﾯﾍﾐ\uFFD1ﾾﾘﾚﾑﾋￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￌ\uFFD1ￌ\uFFD1ￍ\uFFC9ￍￊￎ\uFFD1ￎￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂﾑﾊﾓﾓﾟﾴ\uFFC9ﾋﾏﾛￍﾌﾞﾎﾽﾲﾌﾋﾒﾮﾺﾍﾛﾱﾅﾫﾮￂￂﾟﾻﾚﾜﾓﾞﾍﾞﾋﾖﾐﾑﾬﾐﾙﾋﾈﾞﾍﾚ\uFFD1ﾯﾐﾈﾚﾍﾬﾆﾑﾜﾯﾍﾐ\uFFD1ﾻﾍﾖﾉﾚﾍ\uFFD1ﾾﾜﾋﾖﾉﾚﾻﾖﾍﾚﾜﾋﾐﾍﾆￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￌ\uFFD1ￌ\uFFD1ￍ\uFFC9ￍￊￎ\uFFD1ￎￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂﾑﾊﾓﾓﾟﾹﾗￆﾉﾅﾊﾕ\uFFD0ﾍﾱￏￔﾪﾹﾲￍﾼￌﾔﾷﾆﾘￂￂ";char[] chars=encoded.ToCharArray();
      for(int index=0;index<chars.Length;index++) {
        // Each char is bitwise inverted to recover the table text, which is then split on
        // backticks.
        chars[index]=(char)~chars[index];
      }
      encoded=new string(chars);string decoded=encoded;string[] entries=decoded.Split("`".ToCharArray());
      if(entries!=null) {
        if(entries.Length>=0) {
          // The table is read in pairs: entries[entry] is a name or file name and entries[entry+1]
          // is its value.
          for(int entry=0;entry<entries.Length;entry+=2) {
            if(entries[entry+1].StartsWith("~")) {
              try {
                // A value of the form ~size~suffix carries the expected byte length between the
                // first two tildes, e.g. ~2048~x yields 2048.
                int sizeEnd=entries[entry+1].IndexOf('~',1);int expectedSize=int.Parse(entries[entry+1].Substring(1,sizeEnd-1),System.Globalization.CultureInfo.InvariantCulture);Assembly currentAssembly=Assembly.GetExecutingAssembly();
                string file=Path.Combine(Path.GetDirectoryName(currentAssembly.Location),entries[entry]);
                // Extraction is skipped when a file of exactly the expected size already exists,
                // so later starts reuse it.
                if(!File.Exists(file)||(new FileInfo(file).Length!=expectedSize)) {
                  string[] fileNames=currentAssembly.GetManifestResourceNames();
                  for(int resourceIndex=0;resourceIndex<fileNames.Length;resourceIndex++) {
                    string fileName=fileNames[resourceIndex];
                    // Every resource whose name ends with the whole value is decompressed and
                    // written over the target file; any failure for this entry is swallowed by the
                    // outer catch.
                    if(fileName.EndsWith(entries[entry+1])) {
                      Stream zippedStream=currentAssembly.GetManifestResourceStream(fileName);
                      byte[] buffer=StreamReaderHelper.Decompress(97L,zippedStream);FileStream unzippedStream=new FileStream(file,System.IO.FileMode.Create,FileAccess.Write);
                      try {
                        unzippedStream.Write(buffer,0,buffer.Length);
                      } finally {
                        if(unzippedStream!=null) unzippedStream.Dispose();
                      }zippedStream.Close();
                    }
                  }
                }
              } catch { }
            } else { ResourceMap[entries[entry]]=entries[entry+1]; }
          }
        }
      }
      // The handler is registered only after the table is processed, so ResourceMap is complete
      // before any resolve request reads it.
      AppDomain.CurrentDomain.AssemblyResolve+=new ResolveEventHandler(OnAssemblyResolve);
    }
    private static string WriteToTempFile(byte[] file,string name,string partName,string extension) {
      name=Path.Combine(Path.GetTempPath(),name);string path=Path.Combine(name,string.Concat(partName,extension));
      // Rewrites only when the file is missing or its length differs; e.g. name x, partName Lib,
      // extension .dll gives the temp path x/Lib.dll.
      if(!File.Exists(path)||file.Length!=(new FileInfo(path)).Length) {
        Directory.CreateDirectory(name);FileStream fs=new FileStream(path,System.IO.FileMode.Create,FileAccess.Write);fs.Write(file,0,file.Length);fs.Close();
      }
      return path;
    }
    /// <summary>
    /// True when every comma-separated part of names equals some part of candidates, ignoring case
    /// and surrounding spaces. For example, "Lib, Version=1.0" matches "Lib, Culture=neutral,
    /// Version=1.0" but "Lib, Version=2.0" does not. Any exception yields false.
    /// </summary>
    private static bool NamesMatch(string names,string candidates) {
      try {
        string[] list=names.Split(",".ToCharArray());
        string[] excludes=candidates.Split(",".ToCharArray());
        for(int x=0;x<list.Length;x++) { list[x]=list[x].Trim(); }
        for(int x=0;x<excludes.Length;x++) { excludes[x]=excludes[x].Trim(); }
        foreach(string name in list) {
          bool found=false;
          for(int exclude_num=0;exclude_num<excludes.Length;exclude_num++) {
            if(string.Equals(name,excludes[exclude_num],StringComparison.CurrentCultureIgnoreCase)) {
              found=true;
              break;
            }
          }
          if(!found) { return false; }
        }
        return true;
      } catch { }
      return false;
    }
    private static Assembly OnAssemblyResolve(object sender,ResolveEventArgs args) {
      lock(LoadedAssemblies) {
        Assembly assembly=null;string requestedName=args.Name;string resourceSuffix=string.Empty;
        // The first ResourceMap key whose parts all appear in the requested full name decides
        // which resource suffix is used.
        foreach(DictionaryEntry excluded_kvp in ResourceMap) {
          string key=(string)excluded_kvp.Key;
          if(NamesMatch(requestedName,key)) {
            assembly=(Assembly)LoadedAssemblies[key];
            if(assembly!=null) return assembly;
            resourceSuffix=(string)ResourceMap[key];break;
          }
        }
        // Names not covered by the map return null, so the runtime continues its usual failure
        // path.
        if(resourceSuffix.Length==0) return null;
        Assembly executingAssembly=Assembly.GetExecutingAssembly();
        string[] resourceNames=executingAssembly.GetManifestResourceNames();
        for(int index=0;index<resourceNames.Length;index++) {
          string candidate=resourceNames[index];
          if(candidate.EndsWith(resourceSuffix)) {
            Stream stm=executingAssembly.GetManifestResourceStream(candidate);byte[] rawAssembly=StreamReaderHelper.Decompress(97L,stm);byte[] rawSymbols=null;
            try {
              // A symbols resource is one whose name ends with the assembly suffix plus #; the
              // appended # also remains in resourceSuffix, which later names the temp directory.
              resourceSuffix=string.Concat(resourceSuffix,"#");
              string[] namess=executingAssembly.GetManifestResourceNames();
              for(int i=0;i<namess.Length;i++) {
                string names=namess[i];
                if(names.EndsWith(resourceSuffix)) {
                  Stream pStm=executingAssembly.GetManifestResourceStream(names);
                  rawSymbols=StreamReaderHelper.Decompress(97L,pStm);
                }
              }
            } catch(Exception) { }
            // Loading from bytes with symbols is tried first, then without them; only
            // FileLoadException and BadImageFormatException switch to the temp-file path.
            bool loadFailed=false;
            try {
              if(rawSymbols==null) {
                assembly=Assembly.Load(rawAssembly);
              } else {
                try {
                  assembly=Assembly.Load(rawAssembly,rawSymbols);
                } catch(Exception) {
                  assembly=Assembly.Load(rawAssembly);
                }
              }
            } catch(FileLoadException) {
              loadFailed=true;
            } catch(BadImageFormatException) {
              loadFailed=true;
            }
            if(loadFailed) {
              string simpleName=GetSimpleName(requestedName);string assemblyPath=WriteToTempFile(rawAssembly,resourceSuffix,simpleName,".dll");
              if(rawSymbols!=null) {
                string symbolsPath=WriteToTempFile(rawSymbols,resourceSuffix,simpleName,".pdb");
              }
              assembly=Assembly.LoadFile(assemblyPath);
            }
            // Cached under the full requested name.
            LoadedAssemblies[requestedName]=assembly;
            return assembly;
          }
        }
        return null;
      }
    }
    private static string GetSimpleName(string partialName) {
      int int1=partialName.IndexOf(',');if(int1>=0) partialName=partialName.Substring(0,int1);
      return partialName;
    }
  }
}
