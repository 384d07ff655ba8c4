/*
 * Maps capture records onto a SQLite file in the current user's application-data folder. Each
 * context instance builds its own connection in OnConfiguring, so it needs no injected options.
 * OnModelCreating declares the key as caller-assigned and marks the image, dimension, size, source
 * and capture-area columns as required.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using OCRNotesTray.Models;

namespace OCRNotesTray.Data;

public class CaptureDbContext : DbContext
{
    public DbSet<CaptureEntity> Captures { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var dbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "OCRNotesTray", "captures.db"
        );
        // SQLite cannot create the file inside a missing folder, and CreateDirectory does nothing
        // when the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(dbPath)!);
        optionsBuilder.UseSqlite($"Data Source={dbPath}");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<CaptureEntity>(entity =>
        {
            entity.HasKey(e => e.Id);
            // The database never generates Ids, so each CaptureEntity must have a unique Id set
            // before it is added.
            entity.Property(e => e.Id).ValueGeneratedNever();
            entity.Property(e => e.Timestamp).IsRequired();
            entity.Property(e => e.ImageData).IsRequired();
            entity.Property(e => e.ThumbnailData);
            entity.Property(e => e.Width).IsRequired();
            entity.Property(e => e.Height).IsRequired();
            entity.Property(e => e.SizeInBytes).IsRequired();
            entity.Property(e => e.FilePath);
            entity.Property(e => e.ExtractedText);
            entity.Property(e => e.Source).IsRequired();
            entity.Property(e => e.CaptureAreaX).IsRequired();
            entity.Property(e => e.CaptureAreaY).IsRequired();
            entity.Property(e => e.CaptureAreaWidth).IsRequired();
            entity.Property(e => e.CaptureAreaHeight).IsRequired();
        });
    }
}
