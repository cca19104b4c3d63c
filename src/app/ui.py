"""PDF-Decrypt: saves an unprotected copy of each PDF, started by the launcher with their paths."""
import locale
import os
import sys
import tkinter
from tkinter import filedialog, messagebox, simpledialog

import pikepdf

TITLE = "PDF-Decrypt"


def pick(en, de):
    return de if (locale.getlocale()[0] or "").lower().startswith(("de", "german")) else en


def decrypt(path):
    """Saves path's unprotected copy beside it and returns its name; None where no password was given."""
    password = ""
    while True:
        try:
            pdf = pikepdf.open(path, password=password)
            break
        except pikepdf.PasswordError:
            wrong = pick("Wrong password. ", "Falsches Passwort. ") if password else ""
            password = simpledialog.askstring(
                TITLE, wrong + pick("Password for %s:", "Passwort für %s:") % os.path.basename(path), show="*")
            if password is None:
                return None
    out = os.path.splitext(path)[0] + "_decrypted.pdf"
    with pdf:
        pdf.save(out)
    return out


def main(paths):
    tkinter.Tk().withdraw()
    paths = paths or filedialog.askopenfilenames(title=TITLE, filetypes=[("PDF", "*.pdf")])
    if not paths:
        return 0
    saved, failed = [], []
    for path in paths:
        try:
            out = decrypt(path)
        except (pikepdf.PdfError, OSError) as e:
            failed.append(str(e))
            continue
        if out:
            saved.append(out)
        else:
            failed.append("%s: %s" % (path, pick("no password given", "kein Passwort eingegeben")))
    text = pick("Saved:\n", "Gespeichert:\n") + "\n".join(saved)
    if failed:
        messagebox.showerror(TITLE, pick("Left out:\n", "Ausgelassen:\n") + "\n".join(failed)
                             + ("\n\n" + text if saved else ""))
        return 2
    messagebox.showinfo(TITLE, text)
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
