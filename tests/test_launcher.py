import os, shutil, subprocess, tempfile, unittest

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "launcher", "bin", "Debug", "net48")


def start(folder, *paths):
    return subprocess.Popen(["mono", os.path.join(folder, "PDF-Decrypt.exe")] + list(paths))


def answer(*keys):
    """Waits for a visible PDF-Decrypt window, focuses it and presses keys (Return by default)."""
    found = subprocess.run(["xdotool", "search", "--sync", "--onlyvisible", "--name", "PDF-Decrypt"],
                           capture_output=True, text=True, timeout=60)
    subprocess.run(["xdotool", "windowfocus", "--sync", found.stdout.split()[0], "key"] + list(keys or ["Return"]),
                   check=True, timeout=20)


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
                os.makedirs(os.path.join(folder, "app"), exist_ok=True)
                open(os.path.join(folder, "app", "ui.py"), "a").close()
                python = os.path.join(folder, "runtime", "python.exe")
                with open(python, "w") as f:
                    f.write("#!/bin/sh\ntouch ran\necho broken >&2\nexit %d\n" % code)
                proc = start(folder)
                if code == 1:
                    answer()
                self.assertEqual(proc.wait(timeout=60), 0)
                self.assertTrue(os.path.exists(os.path.join(folder, "ran")))


if __name__ == "__main__":
    unittest.main()
