/*
 * Describes a viewport split layout: the viewport count, each viewport's camera orientation and
 * screen position, and the split point. It reads and writes a four-line text form. The defaults
 * are one ISO viewport with the split at the screen centre. The string constructor starts from
 * those defaults and overwrites them section by section, stopping at the first section that does
 * not fit. Sections parsed before that point keep their values. ToString writes the same four
 * lines.
 */
using System;
using Studio.Presentation.Camera;
using Unity.Mathematics;
using UnityEngine;

public class ViewportsLayoutInfo
{
    private int numOfViewport;
    private CameraOrientation[] cameraOrientations;
    private ViewportLayoutT[] positions;
    private int splitX;
    private int splitY;

    public enum ViewportLayoutT
    {
        Single,
        Left,
        LeftTop,
        LeftBottom,
        Right,
        RightTop,
        RightBottom
    };

    public ViewportsLayoutInfo()
    {
        numOfViewport = 1;

        cameraOrientations = new CameraOrientation[numOfViewport];
        cameraOrientations[0] = CameraOrientation.ISO;

        // decide position of screens
        positions = new ViewportLayoutT[numOfViewport];
        positions[0] = ViewportLayoutT.Single;

        // Integer division gives the centre, e.g. a 1920x1080 screen yields 960 and 540.
        splitX = Screen.width / 2;
        splitY = Screen.height / 2;
    }

    public ViewportsLayoutInfo(string contents) : this()
    {
        if(string.IsNullOrEmpty(contents))
        {
            return;
        }

        // The expected text looks like "2\n0, 3\n1, 4\n960:540". Int32.Parse tolerates the spaces
        // that ToString writes after each comma.
        string[] lines = contents.Split('\n');
        // A trailing newline produces five elements, so the whole text is ignored and the defaults
        // stay.
        if(lines.Length != 4)
        {
            // you must have exact amount of line..
            return;
        }

        // Int32.Parse throws FormatException on a non-numeric count.
        numOfViewport = Int32.Parse(lines[0]);
        // When the count is out of range, it is reset to 1 so it matches the default
        // single-element arrays, which are left untouched.
        if(numOfViewport <= 0 || numOfViewport > 4)
        {
            // it's not allowed!
            numOfViewport = 1;
            return;
        }

        // make new instances
        cameraOrientations = new CameraOrientation[numOfViewport];
        positions = new ViewportLayoutT[numOfViewport];

        string[] tokens = lines[1].Split(',');

        // if there is any problem, ignore to exract infos
        if(tokens.Length != numOfViewport)
        {
            return;
        }

        for(int i = 0; i < numOfViewport; i++)
        {
            // The cast does not check that the number is a defined CameraOrientation member.
            cameraOrientations[i] = (CameraOrientation)Int32.Parse(tokens[i]);
        }

        tokens = lines[2].Split(',');

        // if there is any problem, ignore to exract infos
        if(tokens.Length != numOfViewport)
        {
            return;
        }

        for(int i = 0; i < numOfViewport; i++)
        {
            positions[i] = (ViewportLayoutT)Int32.Parse(tokens[i]);
        }

        // last parse split positions
        tokens = lines[3].Split(':');

        // if there is any problem, ignore to exract infos
        if(tokens.Length != 2)
        {
            return;
        }

        SplitPosX = Int32.Parse(tokens[0]);
        SplitPosY = Int32.Parse(tokens[1]);
    }

    public int NumOfViewport
    {
        get { return numOfViewport; }
        set { numOfViewport = value; }
    }

    public CameraOrientation[] CameraOrientations
    {
        get { return cameraOrientations; }
        set { cameraOrientations = value; }
    }

    public ViewportLayoutT[] Positions
    {
        get { return positions; }
        set { positions = value; }
    }

    public int SplitPosX
    {
        get { return splitX; }
        set { splitX = value; }
    }

    public int SplitPosY
    {
        get { return splitY; }
        set { splitY = value; }
    }

    public override string ToString()
    {
        // Both arrays must hold at least numOfViewport elements. The public setters replace the
        // arrays and the count independently, without resizing or validating them.
        string str = "";

        // num of view
        str += (numOfViewport).ToString() + "\n";

        // cameras
        for(int i = 0; i < numOfViewport; i++)
        {
            str += (int)cameraOrientations[i];
            if(i + 1 != numOfViewport)
            {
                str += ", ";
            }
        }
        str += "\n";

        // view positions
        for(int i = 0; i < numOfViewport; i++)
        {
            str += (int)positions[i];
            if(i + 1 != numOfViewport)
            {
                str += ", ";
            }
        }
        str += "\n";

        // split view positions
        str += (SplitPosX).ToString() + ":" + (SplitPosY).ToString();

        return str;
    }

    public void rearrange()
    {
    }
}
