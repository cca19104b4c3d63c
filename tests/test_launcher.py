import os, shutil, subprocess, tempfile, time, unittest

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "launcher", "bin", "Debug", "net48")


def start(folder, *paths, **popen):
    return subprocess.Popen(["mono", os.path.join(folder, "PDF-Decrypt.exe")] + list(paths), **popen)


def answer(text="", key="Return"):
    """Waits for a visible PDF-Decrypt window, focuses it, types text there and presses key."""
    found = subprocess.run(["xdotool", "search", "--sync", "--onlyvisible", "--name", "PDF-Decrypt"],
                           capture_output=True, text=True, timeout=60)
    subprocess.run(["xdotool", "windowfocus", "--sync", found.stdout.split()[0], "type", "--args", "1", text,
                    "key", key], check=True, timeout=20)
    time.sleep(1)  # lets the window close before the next one is looked for


class LauncherTest(unittest.TestCase):
    def test_missing_runtime_shows_box(self):
        with tempfile.TemporaryDirectory() as tmp:
            shutil.copy(os.path.join(OUT, "PDF-Decrypt.exe"), tmp)
            proc = start(tmp)
            answer()
            self.assertEqual(proc.wait(timeout=60), 0)

    def test_python_error_shows_box_unless_exit_2(self):
        for code in (1, 2):
            with tempfile.TemporaryDirectory() as tmp:
                folder = shutil.copytree(OUT, os.path.join(tmp, "out"))
                with open(os.path.join(folder, "runtime", "python.exe"), "w") as f:
                    f.write("#!/bin/sh\necho broken >&2\nexit %d\n" % code)
                proc = start(folder)
                if code == 1:
                    answer()
                self.assertEqual(proc.wait(timeout=60), 0)
