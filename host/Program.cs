/*
 * Drives the game from text commands: Main picks a data folder, Start resets the engine and loads
 * the first scene, and then each input line goes through Execute until the input ends or a quit
 * command arrives. Commands that act on the game (call, button, type, press, drag, release, touch,
 * key, hit, remote) advance one frame afterwards so the game can react, while show, text, tree and
 * prefs only read. Objects are looked up through Find, components through Live and types through
 * FindType. Text arguments become typed values through Parse, and results are printed back through
 * Format. All output goes to Engine.Output, and a failing command prints an error line instead of
 * ending the run.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part. It loads the first scene, then reads commands, one a line, from
/// standard input or a file, and prints what the game logs and what is asked.
/// </summary>
public static class Host
{
    /// <summary>
    /// Used for every number read or printed, so "0.5" parses and floats print with a dot whatever
    /// the machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static int Main(string[] args)
    {
        // GAME_DATA wins when it is set; otherwise the folder is .gamedata under the current
        // directory.
        string data = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), ".gamedata");
        Start(data);
        // A first argument names a script file to read; without one, commands come from standard
        // input.
        using (TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // Stops at the first quit, so any lines after it are never read; Main returns 0
                // either way, even when commands printed errors.
                if (!Execute(line)) break;
            }
        }
        return 0;
    }

    /// <summary>Resets the engine over a persistent data folder and loads the first scene.</summary>
    public static void Start(string persistentDataPath)
    {
        Engine.Reset(persistentDataPath);
        SceneTable.Install();
        Engine.LoadScene("SplashScreen");
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Execute(string line)
    {
        // Everything from the first '#' on is a comment, so no argument, not even typed text, can
        // contain '#'.
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        // Any run of spaces and tabs separates words, and a blank or comment-only line does
        // nothing and keeps the run going.
        var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try
        {
            // A missing argument, such as words[1] on a one-word line, throws
            // IndexOutOfRangeException, which the catch below reports like any other error.
            switch (words[0])
            {
                case "quit": return false;
                case "scene": Engine.LoadScene(words[1]); break;
                case "wait": Engine.Run(float.Parse(words[1], Inv)); break;
                // The words after the target are the method's arguments, read by Call.
                case "call": Call(words[1], words.Skip(2).ToArray()); Engine.Frame(); break;
                case "button": Click(words[1]); Engine.Frame(); break;
                // The line is split again into at most three pieces so the text keeps its inner
                // spaces: "type NameField  Ann Lee" gives "Ann Lee". With no text, the field is
                // set to empty.
                case "type": TypeInto(words[1], (line.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries).Skip(2).FirstOrDefault() ?? "").TrimStart()); Engine.Frame(); break;
                case "press": Engine.MousePress(Point(words, 1)); Engine.Frame(); break;
                case "drag": Engine.MouseDrag(Point(words, 1)); Engine.Frame(); break;
                case "release": Engine.MouseRelease(Point(words, 1)); Engine.Frame(); break;
                case "touch":
                    // touch PHASE X Y [FINGER]: the phase name matches TouchPhase
                    // case-insensitively, and the finger id is 0 when the fifth word is absent.
                    Engine.Touch((TouchPhase)Enum.Parse(typeof(TouchPhase), words[1], true), Point(words, 2), words.Length > 4 ? int.Parse(words[4], Inv) : 0);
                    Engine.Frame();
                    break;
                case "key": Engine.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Engine.Frame(); break;
                case "hit":
                    // Both objects are looked up with touching set, so a copy whose collider can
                    // touch wins over one of the same name whose collider is off.
                    Print(Engine.Contact(Need(words[1], true), Need(words[2], true)) ? "hit " + words[1] + " " + words[2] : "no contact (a collider is missing, disabled or ignored)");
                    Engine.Frame();
                    break;
                case "show": Show(words[1]); break;
                case "text": ShowText(words[1]); break;
                // Starts from every root object; Tree then leaves out objects that are inactive
                // themselves, along with all their children.
                case "tree": foreach (var g in Engine.SceneObjects.Where(g => g.transform.parent == null)) Tree(g.transform, ""); break;
                // Each key prints its value, or "(none)" when it is unset; "prefs" with no keys
                // prints nothing.
                case "prefs": foreach (var k in words.Skip(1)) Print(k + " = " + EncryptedPlayerPrefs.GetString(k, "(none)")); break;
                // The value is the remaining words rejoined with single spaces, so runs of
                // whitespace inside it collapse.
                case "pref": EncryptedPlayerPrefs.SetString(words[1], string.Join(" ", words.Skip(2))); break;
                case "remote": Remote(words[1], words[2], words.Skip(3).ToArray()); Engine.Frame(); break;
                default: Print("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            Print("error: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e).Message);
        }
        return true;
    }

    static void Print(string s) { Engine.Output.WriteLine(s); }

    /// <summary>
    /// Reads the two words from index i on as x and y: the words "3" and "-1.5" give (3, -1.5).
    /// </summary>
    static Vector2 Point(string[] w, int i) => new Vector2(float.Parse(w[i], Inv), float.Parse(w[i + 1], Inv));

    /// <summary>A type of the game or of the stand-ins by its name (a nested one as Outer.Inner).</summary>
    public static Type FindType(string name)
    {
        // The game's assembly is searched before the engine's, so a game type wins over an engine
        // type with the same short name.
        foreach (var asm in new[] { typeof(InventoryController).Assembly, typeof(GameObject).Assembly })
        {
            // Matching a '.'-prefixed suffix of the full name, with '+' turned into '.', lets
            // "Inner", "Outer.Inner" or a namespaced name all match, while "Manager" does not
            // match GameManager. When several types share the suffix, the first one the assembly
            // lists is taken.
            var t = asm.GetTypes().FirstOrDefault(x => ("." + x.FullName.Replace('+', '.')).EndsWith("." + name));
            if (t != null) return t;
        }
        throw new ArgumentException("no type " + name);
    }

    /// <summary>The live component of a type: an active one first, else one on an inactive object.</summary>
    public static Component Live(Type type)
    {
        // Every component of every scene object is checked, inactive ones included, and subclasses
        // count as instances of the type.
        var all = Engine.SceneObjects.SelectMany(g => g.GetComponents<Component>()).Where(c => type.IsInstanceOfType(c)).ToList();
        // An inactive instance is still returned rather than failing; only the absence of any
        // instance throws.
        return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault() ?? throw new ArgumentException("no live " + type.Name);
    }

    /// <summary>
    /// An object by name or path ("Enemy/head"), active ones first; a clone answers to its prefab's name.
    /// For a contact (touching), one whose collider can touch comes first (a stuck arrow's is off),
    /// and of those one on a moving body (a nocked arrow is held kinematic).
    /// </summary>
    public static GameObject Find(string path, bool touching = false)
    {
        // Only the first '/' splits: "Enemy/head/x" looks up Enemy and then asks its transform for
        // the child path "head/x". A root whose child path is missing drops out, so a later match
        // can still answer. OrderBy is stable, so the active-first order still breaks ties within
        // one contact rank; without touching, every key is 0 and that order stands.
        var parts = path.Split(new[] { '/' }, 2);
        return Engine.SceneObjects.Where(g => g.name == parts[0] || g.name == parts[0] + "(Clone)")
            .OrderBy(g => g.activeInHierarchy ? 0 : 1)
            .Select(g => parts.Length == 1 ? g : g.transform.Find(parts[1])?.gameObject).Where(g => g != null)
            .OrderBy(g => touching ? Touch(g) : 0).FirstOrDefault();
    }

    /// <summary>
    /// Ranks an object for contact: 0 for an enabled collider on a moving body or on no body at
    /// all, 1 for one on a kinematic body, and 2 when the object is inactive or has no enabled
    /// collider. Only the first enabled Collider2D is looked at.
    /// </summary>
    static int Touch(GameObject g)
    {
        var c = g.activeInHierarchy ? g.GetComponents<Collider2D>().FirstOrDefault(x => x.enabled) : null;
        return c == null ? 2 : c.attachedRigidbody && c.attachedRigidbody.isKinematic ? 1 : 0;
    }

    static GameObject Need(string path, bool touching = false) => Find(path, touching) ?? throw new ArgumentException("no object " + path);

    static void Call(string target, string[] args)
    {
        // The last dot separates type from method, so a nested type can be named:
        // "Outer.Inner.Run" gives the type Outer.Inner and the method Run. A target with no dot
        // makes Substring throw, which Execute reports.
        int dot = target.LastIndexOf('.');
        var type = FindType(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        // Overloads are told apart only by their argument count; among public methods with the
        // same name and count, the first one reflection lists is called.
        var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length) ?? throw new ArgumentException("no method " + target + " with " + args.Length + " arguments");
        var ps = method.GetParameters();
        // Each word is converted to its parameter's type by Parse: "3" for an int, "1,2,0" for a
        // Vector3.
        var values = ps.Select((p, i) => Parse(args[i], p.ParameterType)).ToArray();
        // Instance methods run on the live component of the type; static ones need no component at
        // all.
        object result = method.Invoke(method.IsStatic ? null : Live(type), values);
        // Void methods and methods returning an IEnumerator print nothing.
        if (method.ReturnType != typeof(void) && !(result is IEnumerator)) Print(target + " = " + Format(result));
    }

    /// <summary>
    /// Plays another player on the Photon stand-in: connect, create/join/random (a room), leave,
    /// chat USER TEXT (a private chat message, from a player in chat such as an answering friend),
    /// rpc METHOD ARGS (to the scene's [PunRPC] method of that name, each argument read as its
    /// parameter's type), serialize OBJECT TYPE:VALUE... (to that object's view), and sent (prints
    /// the RPCs and serialized values the game sent since the last time, and the chat messages this
    /// player received).
    /// </summary>
    static void Remote(string name, string action, string[] args)
    {
        // connect adds a new remote player under the name; every other action needs a player
        // already connected and finds it by NickName.
        var player = action == "connect" ? PhotonCloud.AddRemotePlayer(name)
            : PhotonCloud.remotes.FirstOrDefault(r => r.Player.NickName == name) ?? throw new ArgumentException("no remote player " + name);
        switch (action)
        {
            case "connect": break;
            // The room name is the first argument, or null when none is given; rooms are created
            // visible and for two players.
            case "create": Print("created = " + player.CreateRoom(args.FirstOrDefault(), new RoomOptions { IsVisible = true, MaxPlayers = 2 })); break;
            case "join": Print("joined = " + player.JoinRoom(args[0])); break;
            case "random": Print("joined = " + player.JoinRandomRoom()); break;
            case "leave": player.LeaveRoom(); break;
            case "chat": Print("sent = " + player.SendPrivateMessage(args[0], string.Join(" ", args.Skip(1)))); break;
            case "rpc":
                // Public and private instance methods of every MonoBehaviour in the scene are
                // searched, and a PhotonMessageInfo parameter is not counted against the
                // arguments. So "rpc Hit 3" matches both Hit(int) and Hit(int, PhotonMessageInfo).
                var method = Engine.SceneObjects.SelectMany(g => g.GetComponents<MonoBehaviour>())
                    .SelectMany(m => m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    .FirstOrDefault(m => m.Name == args[0] && m.IsDefined(typeof(PunRPC), true)
                        && m.GetParameters().Count(p => p.ParameterType != typeof(PhotonMessageInfo)) == args.Length - 1)
                    ?? throw new ArgumentException("no [PunRPC] " + args[0] + " with " + (args.Length - 1) + " arguments in the scene");
                // The values are read against the method's leading parameters, one for each
                // argument after the method name.
                player.RpcToScene(args[0], method.GetParameters().Take(args.Length - 1).Select((p, i) => Parse(args[i + 1], p.ParameterType)).ToArray());
                break;
            case "serialize":
                // Each value is TYPE:VALUE, with TYPE a System type name such as "Int32:5" or
                // "Single:0.5"; an unknown type name throws. The view id comes from the named
                // object's PhotonView.
                player.Serialize(Need(args[0]).GetComponent<PhotonView>().viewID, args.Skip(1)
                    .Select(a => a.Split(new[] { ':' }, 2)).Select(a => Parse(a[1], Type.GetType("System." + a[0], true))).ToArray());
                break;
            case "sent":
                // Only entries added since the last "sent" are printed. These counters are shared
                // by all remote players, while received chat is kept and cleared per player.
                foreach (var rpc in PhotonCloud.sent.Skip(sentShown)) Print("rpc " + rpc.Method + " " + Format(rpc.Args));
                foreach (var w in PhotonCloud.written.Skip(writtenShown)) Print("serialized " + Format(w.Values));
                foreach (var m in player.chatReceived) Print("chat " + m);
                player.chatReceived.Clear();
                sentShown = PhotonCloud.sent.Count;
                writtenShown = PhotonCloud.written.Count;
                break;
            default: throw new ArgumentException("unknown remote action " + action);
        }
    }

    /// <summary>
    /// Counts of the sent RPCs and written values already printed; they start at 0 and only grow.
    /// </summary>
    static int sentShown, writtenShown;

    /// <summary>
    /// Turns one word into a value of type t. Arrays split on commas and parse each element, so
    /// "1,2,3" as int[] gives [1, 2, 3]. Enums take a number or a case-insensitive name, and
    /// anything else goes through Convert with the invariant culture.
    /// </summary>
    static object Parse(string s, Type t)
    {
        // Needs at least three comma-separated numbers; fewer throw, and extras are ignored.
        if (t == typeof(Vector3)) { var v = s.Split(',').Select(x => float.Parse(x, Inv)).ToArray(); return new Vector3(v[0], v[1], v[2]); }
        if (t.IsArray)
        {
            var parts = s.Split(',');
            var array = Array.CreateInstance(t.GetElementType(), parts.Length);
            for (int i = 0; i < parts.Length; i++) array.SetValue(Parse(parts[i], t.GetElementType()), i);
            return array;
        }
        // A number is taken as the underlying value even if no enum member has it.
        if (t.IsEnum) return int.TryParse(s, out int n) ? Enum.ToObject(t, n) : Enum.Parse(t, s, true);
        if (t == typeof(string)) return s;
        return Convert.ChangeType(s, t, Inv);
    }

    /// <summary>
    /// Presses a Button only as a player could: the object must be active and the Button enabled
    /// and interactable. Its onClick listeners then run at once.
    /// </summary>
    static void Click(string path)
    {
        var go = Need(path);
        if (!go.activeInHierarchy) throw new ArgumentException(path + " is not active");
        var b = go.GetComponent<Button>() ?? throw new ArgumentException(path + " has no Button");
        if (!b.enabled) throw new ArgumentException(path + " is disabled");
        if (!b.interactable) throw new ArgumentException(path + " is not interactable");
        b.onClick.Invoke();
    }

    /// <summary>Types into an InputField as a player would: an active, enabled, interactable one, within its character limit.</summary>
    static void TypeInto(string path, string text)
    {
        var go = Need(path);
        if (!go.activeInHierarchy) throw new ArgumentException(path + " is not active");
        var field = go.GetComponent<InputField>() ?? throw new ArgumentException(path + " has no InputField");
        if (!field.enabled || !field.interactable) throw new ArgumentException(path + " cannot be typed into");
        // A characterLimit of 0 means no limit; with a limit of 10, a 15-character text keeps its
        // first 10 characters.
        field.text = field.characterLimit > 0 && text.Length > field.characterLimit ? text.Substring(0, field.characterLimit) : text;
    }

    /// <summary>Prints TYPE.MEMBER[.MEMBER...]: a member of the live component, then members of that value.</summary>
    static void Show(string target)
    {
        // Finds the longest dotted prefix that names a type, then reads members along the rest.
        // For "GameManager.shield.activeSelf", the prefix GameManager.shield is no type, so n
        // drops to 1; shield is read from the live GameManager, and activeSelf from that object.
        var parts = target.Split('.');
        int n = parts.Length - 1;
        while (n > 1 && TypeOrNull(string.Join(".", parts.Take(n))) == null) n--;
        object value = Member(FindType(string.Join(".", parts.Take(n))), null, parts[n], true);
        for (int i = n + 1; i < parts.Length; i++)
            value = Member((value ?? throw new ArgumentException(string.Join(".", parts.Take(i)) + " is null")).GetType(), value, parts[i], false);
        Print(target + " = " + Format(value));
    }

    static Type TypeOrNull(string name)
    {
        // Turns the lookup's failure into null so Show can try a shorter prefix.
        try { return FindType(name); } catch (ArgumentException) { return null; }
    }

    /// <summary>A field or property (private too) of owner; of the live component of type when live.</summary>
    static object Member(Type type, object owner, string name, bool live)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        // Walks up the base types so private members declared on a base class are found; the first
        // level that declares the name wins, with a field ahead of a property.
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, all | BindingFlags.DeclaredOnly);
            var p = f == null ? t.GetProperty(name, all | BindingFlags.DeclaredOnly) : null;
            if (f == null && p == null) continue;
            bool isStatic = f != null ? f.IsStatic : p.GetMethod.IsStatic;
            // The live component is fetched only for an instance member, so a static member can be
            // shown even when no component of the type exists.
            if (live && !isStatic) owner = Live(type);
            return f != null ? f.GetValue(isStatic ? null : owner) : p.GetValue(isStatic ? null : owner);
        }
        throw new ArgumentException("no member " + type.Name + "." + name);
    }

    static string Format(object v)
    {
        if (v == null) return "null";
        // Strings are caught before the IEnumerable case, which would otherwise print them as a
        // list of characters.
        if (v is string s) return s;
        // Collections print as [a, b], with each element formatted the same way, so nested arrays
        // nest their brackets.
        if (v is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
        // Numbers and other formattable values use the invariant culture, so 0.5 prints as 0.5.
        if (v is IFormattable f) return f.ToString(null, Inv);
        return v.ToString();
    }

    static void ShowText(string path)
    {
        var go = Need(path);
        var text = go.GetComponent<Text>();
        var mesh = go.GetComponent<TextMesh>();
        // A UI Text is read before a TextMesh; an inactive object is still shown, marked
        // "(inactive)".
        Print(path + ": " + (text != null ? text.text : mesh != null ? mesh.text : "(no text)") + (go.activeInHierarchy ? "" : " (inactive)"));
    }

    static void Tree(Transform t, string indent)
    {
        // An object that is inactive itself is left out with its whole subtree; one that is
        // inactive only through a parent never gets here.
        if (!t.gameObject.activeSelf) return;
        var comps = t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name);
        // The default Untagged tag is not printed; any other tag shows in brackets.
        string tag = t.gameObject.tag == "Untagged" ? "" : " [" + t.gameObject.tag + "]";
        Print(indent + t.gameObject.name + tag + (comps.Any() ? " (" + string.Join(", ", comps) + ")" : ""));
        foreach (Transform c in t) Tree(c, indent + "  ");
    }
}
