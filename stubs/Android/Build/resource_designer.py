#!/usr/bin/env python3
# Stand-in for Xamarin.Android's resource build: runs Debian's aapt on the app's Resources/ and
# manifest, then turns its R.java into the Resource class with Xamarin's nested names
# (Resource.Layout.MessagesView, Resource.Id.title, ...). aapt wants lower-case file names while
# Xamarin keeps a file's own name, so aapt gets lower-cased copies and each field gets back its
# file's own name.
# usage: resource_designer.py PROJECT_DIR OUT_DIR NAMESPACE
import os, re, shutil, subprocess, sys

project, out, namespace = sys.argv[1:4]
res, gen = os.path.join(out, "res"), os.path.join(out, "gen")
shutil.rmtree(res, ignore_errors=True)
shutil.rmtree(gen, ignore_errors=True)
own_names = {}
for folder, _, files in os.walk(os.path.join(project, "Resources")):
    kind = os.path.basename(folder)
    for name in files:
        target_folder = os.path.join(res, kind)
        os.makedirs(target_folder, exist_ok=True)
        shutil.copy(os.path.join(folder, name), os.path.join(target_folder, name.lower()))
        base = os.path.splitext(name)[0]
        own_names[(kind.split("-")[0], base.lower())] = base
os.makedirs(gen)
subprocess.run(["aapt", "package", "-f", "-m", "-J", gen, "-S", res,
                "-M", os.path.join(project, "Properties", "AndroidManifest.xml"),
                "-I", "/usr/share/android-framework-res/framework-res.apk"], check=True)

kinds = {"attr": "Attribute", "dimen": "Dimension"}
java = open(next(os.path.join(d, f) for d, _, fs in os.walk(gen) for f in fs if f == "R.java")).read()
lines = ["[assembly: global::Android.Runtime.ResourceDesignerAttribute(\"%s.Resource\", IsApplication = true)]" % namespace,
         "namespace %s" % namespace, "{", "    public partial class Resource", "    {"]
for kind, body in re.findall(r"public static final class (\w+) \{(.*?)\n    \}", java, re.S):
    if kind == "styleable":
        continue
    lines += ["        public partial class %s" % kinds.get(kind, kind[0].upper() + kind[1:]), "        {"]
    for name, value in re.findall(r"public static final int (\w+)\s*=\s*(0x[0-9a-fA-F]+);", body):
        lines.append("            public const int %s = %s;" % (own_names.get((kind, name), name), value))
    lines += ["        }"]
lines += ["    }", "}"]
open(os.path.join(out, "Resource.designer.cs"), "w").write("\n".join(lines) + "\n")
