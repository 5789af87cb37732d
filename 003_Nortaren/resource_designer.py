#!/usr/bin/env python3
"""Makes the app's Resource class (Nortaren.Mobile.Droid.Resource) with aapt, as Xamarin.Android's build does.

usage: resource_designer.py <project dir> <framework-res dir> <work dir> <output .cs> <namespace>

Resources/ is copied into <work dir>/res with file names (and the @type/name references to them) in lower case,
which aapt requires; <framework-res dir> (the stand-in of android.jar's resources) is packaged with "aapt -x";
aapt then writes R.java, and R.java is turned into C# with the original letter case of the file names.
"""
import os, re, shutil, subprocess, sys

FILE_KINDS = ('anim', 'drawable', 'layout', 'menu', 'raw', 'xml', 'mipmap')
CLASSES = {'attr': 'Attribute', 'id': 'Id', 'layout': 'Layout', 'drawable': 'Drawable', 'color': 'Color',
           'dimen': 'Dimension', 'style': 'Style', 'styleable': 'Styleable', 'anim': 'Animation', 'string': 'String',
           'integer': 'Integer', 'bool': 'Boolean', 'array': 'Array', 'raw': 'Raw', 'menu': 'Menu', 'xml': 'Xml',
           'mipmap': 'Mipmap'}


def main(project, framework, work, output, namespace):
    if not shutil.which('aapt'):
        sys.exit('resource_designer: aapt is not installed (apt-get install -y aapt)')
    res, gen = os.path.join(work, 'res'), os.path.join(work, 'gen')
    for d in (res, gen):
        shutil.rmtree(d, ignore_errors=True)
        os.makedirs(d)
    # original names of file resources, by kind and lower-case name
    names = {}
    source = os.path.join(project, 'Resources')
    for folder in sorted(os.listdir(source)):
        if not os.path.isdir(os.path.join(source, folder)):
            continue
        kind = folder.split('-')[0]
        for f in os.listdir(os.path.join(source, folder)):
            stem = os.path.splitext(f)[0]
            if kind in FILE_KINDS:
                if names.setdefault(kind, {}).setdefault(stem.lower(), stem) != stem:
                    sys.exit('resource_designer: %s/%s differs from %s only in letter case' % (folder, f, names[kind][stem.lower()]))
    def lower(text):
        text = re.sub(r'@(\+?)(%s)/(\w+)' % '|'.join(FILE_KINDS), lambda m: '@%s%s/%s' % (m.group(1), m.group(2), m.group(3).lower()), text)
        return re.sub(r'(<public type="(?:%s)" name=")(\w+)' % '|'.join(FILE_KINDS), lambda m: m.group(1) + m.group(2).lower(), text)
    for folder in os.listdir(source):
        if not os.path.isdir(os.path.join(source, folder)):
            continue
        os.makedirs(os.path.join(res, folder))
        kind = folder.split('-')[0]
        for f in os.listdir(os.path.join(source, folder)):
            stem, ext = os.path.splitext(f)
            target = os.path.join(res, folder, (stem.lower() if kind in FILE_KINDS else stem) + ('.xml' if ext == '.axml' else ext))
            if ext in ('.xml', '.axml'):
                with open(os.path.join(source, folder, f), encoding='utf-8') as r, open(target, 'w', encoding='utf-8') as w:
                    w.write(lower(r.read()))
            else:
                shutil.copyfile(os.path.join(source, folder, f), target)
    manifest = os.path.join(work, 'AndroidManifest.xml')
    with open(os.path.join(project, 'Properties', 'AndroidManifest.xml'), encoding='utf-8') as r, open(manifest, 'w', encoding='utf-8') as w:
        w.write(lower(r.read()))

    framework_apk = os.path.join(work, 'framework-res.apk')
    run(['aapt', 'package', '-f', '-x', '-M', os.path.join(framework, 'AndroidManifest.xml'), '-S', os.path.join(framework, 'res'), '-F', framework_apk])
    run(['aapt', 'package', '-f', '-m', '-J', gen, '-M', manifest, '-S', res, '-I', framework_apk])
    java = [os.path.join(d, f) for d, _, fs in os.walk(gen) for f in fs if f == 'R.java'][0]

    out = ['// Generated at build time by resource_designer.py from aapt\'s R.java for Resources/; do not edit.',
           'namespace ' + namespace, '{', '\tpublic partial class Resource', '\t{']
    with open(java, encoding='utf-8') as r:
        text = re.sub(r'/\*.*?\*/', '', r.read(), flags=re.S)
    for kind, body in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', text, flags=re.S):
        out += ['\t\tpublic partial class ' + CLASSES.get(kind, kind.capitalize()), '\t\t{']
        for name, values in re.findall(r'public static final int\[\] (\w+) = \{([^}]*)\};', body):
            out.append('\t\t\tpublic static int[] %s = new int[] { %s };' % (name, ', '.join(v.strip() for v in values.split(',') if v.strip())))
        for name, value in re.findall(r'public static final int (\w+)\s*=\s*(\w+);', body):
            out.append('\t\t\tpublic const int %s = %s;' % (names.get(kind, {}).get(name, name), value))
        out.append('\t\t}')
    out += ['\t}', '}', '']
    with open(output, 'w', encoding='utf-8') as w:
        w.write('\n'.join(out))


def run(args):
    p = subprocess.run(args, capture_output=True, text=True)
    if p.returncode != 0:
        sys.exit('resource_designer: %s failed:\n%s%s' % (' '.join(args[:2]), p.stdout, p.stderr))


if __name__ == '__main__':
    main(*sys.argv[1:6])
