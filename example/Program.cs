// The host's part: starts the game at the Setup scene, turns typed commands into touches and button presses,
// and after each prints the screen: the road ahead, then each visible UI object with its text or fill.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Scenes must be registered before LoadScene can build Setup. Two seconds of game time let
    /// that scene start up before the first screen is printed.
    /// </summary>
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Setup");
        Engine.Run(2);
        Print();

        string line;
        // Reads commands until input ends. A failing command has its message printed, and the
        // screen is printed after every line, failed or not.
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Do(words);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Print();
        }
    }

    static void Do(string[] words)
    {
        // A blank line splits into no words, so words[0] throws and the loop prints that error.
        switch (words[0])
        {
            case "hold":
                Input.held = true;
                Engine.Run(float.Parse(words[1]));
                Input.held = false;
                // One more frame after the release lets scripts that poll the button each frame
                // see it up.
                Engine.Frame();
                break;
            case "wait":
                Engine.Run(float.Parse(words[1]));
                break;
            case "drag":
                // The move is spread evenly over whole frames: "drag 300 0.5" at 60 frames a
                // second gives 30 frames of 10 pixels each. A duration under half a frame rounds
                // to no frames, so nothing moves.
                int frames = (int)Math.Round(float.Parse(words[2]) / Time.deltaTime);
                float step = float.Parse(words[1]) / frames;
                Input.held = true;
                for (int i = 0; i < frames; i++)
                {
                    Input.mousePosition.y += step;
                    Engine.Frame();
                }
                Input.held = false;
                Engine.Frame();
                break;
            case "press":
                // Calls the named method on every script of the object, with the optional fourth
                // word as its argument. A tenth of a second then runs so the effects show.
                Find(words[1]).SendMessage(words[2], words.Length > 3 ? words[3] : null);
                Engine.Run(0.1f);
                break;
            case "type":
                InputField field = Find(words[1]).GetComponent<InputField>();
                field.text = string.Join(" ", words.Skip(2));
                // onValueChanged is called by hand after the text is set; in the play scene it
                // refreshes the farm name.
                field.onValueChanged(field.text);
                Engine.Run(0.1f);
                break;
            default:
                throw new ArgumentException("commands: hold S, wait S, drag DY S, press OBJECT METHOD [ARG], type OBJECT TEXT");
        }
    }

    static GameObject Find(string name)
    {
        // GameObject.Find skips inactive objects, so only the controls of a shown popup can be
        // reached.
        return GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);
    }

    static void Print()
    {
        float z = CameraPan.instance.transform.position.z;
        // With the camera at z 10, animals between 7.5 and 14.1 count as waiting, and obstacles
        // between 13.6 and 16.5 are listed as traffic. All bounds are exclusive.
        int waiting = UnityEngine.Object.FindObjectsOfType<Ball>().Count(b => b.enabled && b.transform.position.z > z - 2.5f && b.transform.position.z < z + 4.1f);
        var traffic = UnityEngine.Object.FindObjectsOfType<BoxCollider>()
            .Where(c => c.gameObject.tag == "Obstacle" && c.transform.position.z > z + 3.6f && c.transform.position.z < z + 6.5f)
            .Select(c => c.name + " x " + c.transform.position.x.ToString("0.0") + " z " + c.transform.position.z.ToString("0.0"));
        Console.WriteLine("== camera z " + z.ToString("0.0") + "; animals waiting: " + waiting + "; farm: " + string.Join(", ", FarmController.instance.upgrades.Where(u => u.activeSelf).Select(u => u.name))
            + "; traffic ahead: " + string.Join(", ", traffic));
        Show(GameObject.Find("Canvas").transform, "");
    }

    static void Show(Transform parent, string indent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            GameObject o = parent.GetChild(i).gameObject;
            // An inactive object is skipped together with all of its children.
            if (!o.activeSelf)
            {
                continue;
            }
            Text text = o.GetComponent<Text>();
            Image image = o.GetComponent<Image>();
            Button button = o.GetComponent<Button>();
            InputField field = o.GetComponent<InputField>();
            // Line breaks in text become " | " so each object stays on one line. A fill is shown
            // only below 1, and a sprite name only when a sprite is set.
            Console.WriteLine(indent + o.name
                + (text != null ? ": " + text.text.Replace("\n", " | ") : "")
                + (field != null ? ": [" + field.text + "]" : "")
                + (image != null && image.fillAmount < 1 ? " fill " + image.fillAmount.ToString("0.00") : "")
                + (image?.sprite != null ? " (" + image.sprite.name + ")" : "")
                + (button != null && !button.interactable ? " (disabled)" : ""));
            Show(o.transform, indent + "  ");
        }
    }
}
