using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Migration
{
    internal class PathPatternList : IRunbookStore
    {
        private readonly List<string> fileCriteria = new List<string>();
        private readonly List<PathPattern> regexCriteria = new List<PathPattern>();

        public PathPatternList()
        {
        }

        public void Remove(string data)
        {
            if (data != null)
            {
                var lines = data.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    fileCriteria.Add(line.Replace("\r", string.Empty));
                }
            }
            var paths = fileCriteria.Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                if (path.Contains("%userprofile%", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (path.StartsWith("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var filePath = Environment.ExpandEnvironmentVariables(path);
                regexCriteria.Add(new PathPattern(filePath, RegexOptions.IgnoreCase));
            }
        }

        public List<PathPattern> Search(UserProfile details, string sid)
        {
            List<PathPattern> profiles = new List<PathPattern>();
            foreach (var path in fileCriteria.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var regex = path.Replace("%userprofile%", details.ProfileImagePath, StringComparison.OrdinalIgnoreCase);
                regex = Environment.ExpandEnvironmentVariables(regex);
                if (regex.StartsWith("HKEY_USERS"))
                {
                    var parts = regex.Split('\\');
                    if (parts.Length > 1)
                    {
                        if (parts[1].StartsWith("S-", StringComparison.OrdinalIgnoreCase))
                        {
                            parts[1] = sid;
                        }
                    }
                    regex = string.Join('\\', parts);
                }
                var pattern = new PathPattern(regex, RegexOptions.IgnoreCase);
                profiles.Add(pattern);
                if (!regexCriteria.Any(v => v.ToString() == pattern.ToString()))
                {
                    regexCriteria.Add(pattern);
                }
            }
            return profiles;
        }

        public bool Exists(string path)
        {
            return regexCriteria.Any(v => v.IsMatch(path));
        }

        public void Add(PathPattern regex)
        {
            if (!regexCriteria.Any(v => v.ToString() == regex.ToString()))
            {
                regexCriteria.Add(regex);
            }
        }
    }
}
