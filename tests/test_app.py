import os, tempfile, unittest

import pikepdf

from test_launcher import OUT, answer, start


def make(path, **encryption):
    with pikepdf.new() as pdf:
        pdf.add_blank_page()
        pdf.save(path, encryption=pikepdf.Encryption(owner="owner", **encryption))


class AppTest(unittest.TestCase):
    def setUp(self):
        tmp = tempfile.TemporaryDirectory()
        self.addCleanup(tmp.cleanup)
        self.dir = tmp.name

    def assertDecrypted(self, path):
        with pikepdf.open(path[:-4] + "_decrypted.pdf") as pdf:
            self.assertFalse(pdf.is_encrypted)

    def test_saves_unprotected_copies(self):
        os.mkdir(os.path.join(self.dir, "with space"))
        owner, user = os.path.join("with space", "owner.pdf"), os.path.join(self.dir, "user.pdf")
        make(os.path.join(self.dir, owner), user="", allow=pikepdf.Permissions(extract=False))
        make(user, user="secret")
        proc = start(OUT, owner, user, cwd=self.dir)
        answer("wrong")
        answer("secret")
        answer()
        self.assertEqual(proc.wait(timeout=60), 0)
        self.assertDecrypted(os.path.join(self.dir, owner))
        self.assertDecrypted(user)

    def test_leaves_out_cancelled_and_unreadable(self):
        user, note = os.path.join(self.dir, "user.pdf"), os.path.join(self.dir, "note.pdf")
        make(user, user="secret")
        with open(note, "w") as f:
            f.write("not a pdf")
        proc = start(OUT, user, note)
        answer(key="Escape")
        answer()
        self.assertEqual(proc.wait(timeout=60), 0)
        self.assertEqual(sorted(os.listdir(self.dir)), ["note.pdf", "user.pdf"])

    def test_asks_for_files_without_paths(self):
        path = os.path.join(self.dir, "plain.pdf")
        make(path, user="")
        proc = start(OUT)
        answer('"%s"' % path)
        answer()
        self.assertEqual(proc.wait(timeout=60), 0)
        self.assertDecrypted(path)
